/*
 * Keeps exchanges, queues and bindings in memory for tests, and routes and delivers messages among
 * them. FakeExchange decides per binding whether a routing key or header set matches, and Route
 * walks bindings from an exchange, following links to other exchanges, to collect the distinct
 * target queues. Dispatch takes messages off a queue's front and hands each to the next consumer
 * in round-robin order that still has room, recording the delivery on that consumer's channel.
 * Actions that reach client consumers are queued in a callbacks list while SyncRoot is held and
 * run afterwards through Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RabbitMQ.Client;

namespace Lornetec.TestUtilities.FakeRabbitMq
{
    /// <summary>
    /// An in-memory broker for tests: exchanges, bindings and queues live here, shared by every
    /// channel created through a <see cref="FakeConnectionFactory"/> on it. Deliveries are made
    /// synchronously on the thread that caused them (publish, consume, ack, nack, close).
    /// </summary>
    public class FakeRabbitServer
    {
        /// <summary>
        /// One lock over Exchanges, Queues and the bindings and consumers inside them; the internal
        /// helpers below expect the caller to hold it and take no lock themselves.
        /// </summary>
        internal readonly object SyncRoot = new object();
        /// <summary>
        /// Keyed by exchange name; the default exchange is stored under the empty string.
        /// </summary>
        internal readonly Dictionary<string, FakeExchange> Exchanges = new Dictionary<string, FakeExchange>();
        /// <summary>
        /// Keyed by queue name; the default exchange looks queues up here directly by routing key.
        /// </summary>
        internal readonly Dictionary<string, FakeQueue> Queues = new Dictionary<string, FakeQueue>();

        public FakeRabbitServer()
        {
            // The broker's pre-declared exchanges; "" is the default exchange, which routes to the
            // queue whose name equals the routing key.
            AddExchange(new FakeExchange("", ExchangeType.Direct, true, false, null));
            // The amq.* exchanges start with no bindings, so a message published to them reaches
            // nothing until something is bound.
            AddExchange(new FakeExchange("amq.direct", ExchangeType.Direct, true, false, null));
            AddExchange(new FakeExchange("amq.fanout", ExchangeType.Fanout, true, false, null));
            AddExchange(new FakeExchange("amq.topic", ExchangeType.Topic, true, false, null));
            AddExchange(new FakeExchange("amq.headers", ExchangeType.Headers, true, false, null));
        }

        /// <summary>
        /// Indexer assignment, so adding a name already present replaces the earlier exchange
        /// instead of throwing.
        /// </summary>
        private void AddExchange(FakeExchange exchange) => Exchanges[exchange.Name] = exchange;

        /// <summary>Queues the message would reach from the named exchange, following exchange-to-exchange bindings. Call under SyncRoot.</summary>
        internal IList<FakeQueue> Route(string exchangeName, string routingKey, IDictionary<string, object> headers)
        {
            // A list keeps queues in the order they are first reached; duplicates are filtered by
            // Contains in the recursive step.
            var queues = new List<FakeQueue>();
            // Exchange names already entered in this pass; this stops cycles of
            // exchange-to-exchange bindings and evaluates an exchange reached by two paths only
            // once.
            var visited = new HashSet<string>();
            Route(exchangeName, routingKey, headers, queues, visited);
            return queues;
        }

        private void Route(string exchangeName, string routingKey, IDictionary<string, object> headers, List<FakeQueue> queues, HashSet<string> visited)
        {
            // An unknown exchange name routes nowhere rather than failing. Example: A bound to B,
            // and B bound both to A and to queue q; routing from A visits A, then B, skips A as
            // already visited, and gives [q].
            if (!visited.Add(exchangeName) || !Exchanges.TryGetValue(exchangeName, out var exchange))
                return;

            // The default exchange ignores its Bindings list and matches only by queue name.
            if (exchange.Name == "")
            {
                if (Queues.TryGetValue(routingKey, out var direct) && !queues.Contains(direct))
                    queues.Add(direct);
                return;
            }

            // Matching is decided by the source exchange's type; bindings are visited in the order
            // they were added.
            foreach (var binding in exchange.Bindings.Where(b => exchange.Matches(b, routingKey, headers)))
            {
                // Exchange destinations recurse with the same routing key and headers, each judged
                // by its own exchange type.
                if (binding.ToExchange)
                    Route(binding.Destination, routingKey, headers, queues, visited);
                else if (Queues.TryGetValue(binding.Destination, out var queue) && !queues.Contains(queue))
                    queues.Add(queue);
            }
        }

        /// <summary>Removes every binding that points at the named queue or exchange. Call under SyncRoot.</summary>
        internal void RemoveBindingsTo(string destination, bool toExchange)
        {
            // The flag matters because a queue and an exchange may share a name; only bindings of
            // the given kind are removed, on every exchange.
            foreach (var exchange in Exchanges.Values)
                exchange.Bindings.RemoveAll(b => b.Destination == destination && b.ToExchange == toExchange);
        }

        /// <summary>Deletes a queue: its bindings go and its consumers are told they were cancelled. Call under SyncRoot.</summary>
        internal void DeleteQueue(FakeQueue queue, List<Action> callbacks)
        {
            // Removed from the name map first, so later Route calls can no longer reach it.
            Queues.Remove(queue.Name);
            RemoveBindingsTo(queue.Name, false);
            // Iterates over a copy, so the loop is unaffected if ForgetConsumer changes
            // queue.Consumers.
            foreach (var consumer in queue.Consumers.ToList())
            {
                consumer.Model.ForgetConsumer(consumer.Tag);
                // The cancel notice is deferred into callbacks, so the client consumer runs only
                // when the caller executes them.
                callbacks.Add(() => consumer.Consumer.HandleBasicCancel(consumer.Tag));
            }
            queue.Consumers.Clear();
        }

        /// <summary>
        /// Hands ready messages of the queue to its consumers in turn, skipping consumers whose
        /// channel is closed or whose prefetch limit is reached. The deliveries themselves are
        /// added to callbacks, to be run once SyncRoot is released. Call under SyncRoot.
        /// </summary>
        internal void Dispatch(FakeQueue queue, List<Action> callbacks)
        {
            // Stops when the queue is empty or, through the return below, when no consumer can
            // take another message; leftovers wait for the next Dispatch call.
            while (queue.Messages.Count > 0)
            {
                // NextConsumer moves the round-robin cursor past the chosen consumer, so with
                // consumers A and B both able to take more, three messages go A, B, A.
                var consumer = queue.NextConsumer(c => c.CanTakeMore);
                if (consumer == null)
                    return;

                // The message is removed only after a consumer is found, so a queue with no able
                // consumer keeps its messages in order.
                var message = queue.Messages.First.Value;
                queue.Messages.RemoveFirst();
                // The consumer is passed only when acks are expected, null for auto-ack; the
                // returned tag travels with the delivery.
                var deliveryTag = consumer.Model.RecordDelivery(queue, message, consumer.AutoAck ? null : consumer);
                // The lambda captures this iteration's consumer, tag and message, so each queued
                // delivery keeps its own values.
                callbacks.Add(() => consumer.Model.Deliver(consumer, deliveryTag, message));
            }
        }

        /// <summary>
        /// Runs callbacks in the order they were added, so deliveries reach consumers in dispatch
        /// order; an exception from one stops the rest.
        /// </summary>
        internal static void Run(List<Action> callbacks)
        {
            foreach (var callback in callbacks)
                callback();
        }
    }

    /// <summary>
    /// A published message as held in a queue; every property but Redelivered is fixed at
    /// construction.
    /// </summary>
    internal class FakeMessage
    {
        public FakeMessage(string exchange, string routingKey, IBasicProperties properties, byte[] body)
        {
            Exchange = exchange;
            RoutingKey = routingKey;
            Properties = properties;
            Body = body;
        }

        public string Exchange { get; }
        public string RoutingKey { get; }
        public IBasicProperties Properties { get; }
        public byte[] Body { get; }
        /// <summary>
        /// Settable after construction, unlike the other properties, and false for a new message.
        /// </summary>
        public bool Redelivered { get; set; }
    }

    /// <summary>
    /// A binding stored in its source exchange's Bindings; ToExchange tells whether Destination
    /// names an exchange or a queue.
    /// </summary>
    internal class FakeBinding
    {
        public FakeBinding(string destination, bool toExchange, string routingKey, IDictionary<string, object> arguments)
        {
            Destination = destination;
            ToExchange = toExchange;
            // Null key and arguments become empty values, so Matches can split and look up without
            // null checks.
            RoutingKey = routingKey ?? "";
            Arguments = arguments ?? new Dictionary<string, object>();
        }

        public string Destination { get; }
        public bool ToExchange { get; }
        public string RoutingKey { get; }
        public IDictionary<string, object> Arguments { get; }

        /// <summary>
        /// Compares destination, kind and key but not Arguments, so two bindings that differ only
        /// in arguments count as the same.
        /// </summary>
        public bool SameAs(FakeBinding other) =>
            Destination == other.Destination && ToExchange == other.ToExchange && RoutingKey == other.RoutingKey;
    }

    internal class FakeExchange
    {
        public FakeExchange(string name, string type, bool durable, bool autoDelete, IDictionary<string, object> arguments)
        {
            Name = name;
            Type = type;
            Durable = durable;
            AutoDelete = autoDelete;
            Arguments = arguments;
        }

        public string Name { get; }
        public string Type { get; }
        public bool Durable { get; }
        public bool AutoDelete { get; }
        public IDictionary<string, object> Arguments { get; }
        public List<FakeBinding> Bindings { get; } = new List<FakeBinding>();

        /// <summary>
        /// Types other than fanout, topic and headers, including direct and any unknown string,
        /// fall to exact routing-key equality, with a null key treated as empty.
        /// </summary>
        public bool Matches(FakeBinding binding, string routingKey, IDictionary<string, object> headers)
        {
            switch (Type)
            {
                case ExchangeType.Fanout:
                    return true;
                case ExchangeType.Topic:
                    // Both sides are split on dots; e.g. pattern "a.*.c" matches "a.b.c" but not
                    // "a.c".
                    return TopicMatches(binding.RoutingKey.Split('.'), 0, (routingKey ?? "").Split('.'), 0);
                case ExchangeType.Headers:
                    return HeadersMatch(binding.Arguments, headers);
                default:
                    return binding.RoutingKey == (routingKey ?? "");
            }
        }

        // "*" stands for exactly one word, "#" for zero or more words.
        private static bool TopicMatches(string[] pattern, int p, string[] words, int w)
        {
            // Pattern used up: a match only if the words are used up too.
            if (p == pattern.Length)
                return w == words.Length;
            if (pattern[p] == "#")
                return TopicMatches(pattern, p + 1, words, w) || (w < words.Length && TopicMatches(pattern, p, words, w + 1));
            // Words used up while a non-# pattern word remains: no match.
            if (w == words.Length)
                return false;
            return (pattern[p] == "*" || pattern[p] == words[w]) && TopicMatches(pattern, p + 1, words, w + 1);
        }

        // "x-match" = "any" needs one of the bound headers to match, otherwise ("all") every one must.
        private static bool HeadersMatch(IDictionary<string, object> bound, IDictionary<string, object> headers)
        {
            // Null headers act as an empty set; with no wanted keys, all-mode matches and any-mode
            // does not.
            headers = headers ?? new Dictionary<string, object>();
            // A missing x-match, or any value other than "any", means all.
            var matchAny = bound.TryGetValue("x-match", out var mode) && HeaderText(mode) == "any";
            // Arguments starting with x- are control entries, not headers to compare.
            var wanted = bound.Where(kv => !kv.Key.StartsWith("x-", StringComparison.Ordinal)).ToList();
            Func<KeyValuePair<string, object>, bool> matches = kv =>
                headers.TryGetValue(kv.Key, out var value) && (kv.Value == null || HeaderText(kv.Value) == HeaderText(value));
            return matchAny ? wanted.Any(matches) : wanted.All(matches);
        }

        // Strings arrive as byte[] from the wire, so both sides are compared as text.
        private static string HeaderText(object value) =>
            value is byte[] bytes ? Encoding.UTF8.GetString(bytes) : value?.ToString();
    }

    internal class FakeQueue
    {
        /// <summary>
        /// Index in Consumers where the next search starts; it is wrapped with modulo on use, so it
        /// stays valid after consumers are removed.
        /// </summary>
        private int nextConsumer;

        public FakeQueue(string name, bool durable, bool exclusive, bool autoDelete, IDictionary<string, object> arguments, FakeModel owner)
        {
            Name = name;
            Durable = durable;
            Exclusive = exclusive;
            AutoDelete = autoDelete;
            Arguments = arguments;
            Owner = owner;
        }

        public string Name { get; }
        public bool Durable { get; }
        public bool Exclusive { get; }
        public bool AutoDelete { get; }
        public IDictionary<string, object> Arguments { get; }
        public FakeModel Owner { get; }
        /// <summary>
        /// Ready messages, oldest first; Dispatch takes from the front.
        /// </summary>
        public LinkedList<FakeMessage> Messages { get; } = new LinkedList<FakeMessage>();
        public List<FakeConsumer> Consumers { get; } = new List<FakeConsumer>();

        /// <summary>Round-robin over the consumers, returning the next one that passes the test, or null.</summary>
        public FakeConsumer NextConsumer(Func<FakeConsumer, bool> canTake)
        {
            for (var i = 0; i < Consumers.Count; i++)
            {
                // Example: three consumers, cursor 2, consumer 2 refuses and consumer 0 accepts;
                // i=1 picks index 0 and the cursor becomes 1.
                var consumer = Consumers[(nextConsumer + i) % Consumers.Count];
                if (canTake(consumer))
                {
                    nextConsumer = (nextConsumer + i + 1) % Consumers.Count;
                    return consumer;
                }
            }
            // Null when the list is empty or no consumer passes; the cursor then stays put.
            return null;
        }
    }

    /// <summary>
    /// One subscription, linking the client consumer to its queue and to the channel it was made
    /// on.
    /// </summary>
    internal class FakeConsumer
    {
        public FakeConsumer(string tag, FakeQueue queue, bool autoAck, bool exclusive, ushort prefetchCount, IBasicConsumer consumer, FakeModel model)
        {
            Tag = tag;
            Queue = queue;
            AutoAck = autoAck;
            Exclusive = exclusive;
            PrefetchCount = prefetchCount;
            Consumer = consumer;
            Model = model;
        }

        public string Tag { get; }
        public FakeQueue Queue { get; }
        public bool AutoAck { get; }
        public bool Exclusive { get; }
        public ushort PrefetchCount { get; }
        public IBasicConsumer Consumer { get; }
        public FakeModel Model { get; }
        /// <summary>
        /// Deliveries to this consumer not yet acked; compared with PrefetchCount in CanTakeMore.
        /// </summary>
        public int Unacked { get; set; }

        /// <summary>
        /// Auto-ack consumers need only an open channel; otherwise a prefetch of 0 means no
        /// per-consumer cap, and the channel-wide limit must also have room. Example: prefetch 2
        /// with 2 unacked cannot take more.
        /// </summary>
        public bool CanTakeMore =>
            Model.IsOpen && (AutoAck || ((PrefetchCount == 0 || Unacked < PrefetchCount) && Model.HasChannelPrefetchRoom));
    }
}
