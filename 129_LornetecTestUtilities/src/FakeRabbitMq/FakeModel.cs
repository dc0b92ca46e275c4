/*
 * Implements an in-memory AMQP channel over state shared through a FakeRabbitServer. Every public
 * operation runs through Locked, which takes the server's SyncRoot, rejects calls on a closed
 * channel and gathers client callbacks in a list that runs only after the lock is released.
 * Publishes are routed by the server into queues and dispatched; RecordDelivery and Deliver are
 * the entry points for that server-side delivery, so delivery tags, unacknowledged messages and
 * prefetch room are tracked per channel. Acks, nacks and rejects settle entries by tag and can
 * requeue them. Transactions defer publishes and settles as closures replayed at TxCommit, while
 * confirm mode numbers each publish and acknowledges it at once. A channel error or close goes
 * through Shutdown, which tears down consumers, requeues unacked messages and drops exclusive
 * queues before notifying listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMQ.Client.Exceptions;
using RabbitMQ.Client.Framing;

namespace Lornetec.TestUtilities.FakeRabbitMq
{
    /// <summary>
    /// A channel on a <see cref="FakeRabbitServer"/>. Channel errors behave as on a broker: the
    /// channel closes with the AMQP reply code and an <see cref="OperationInterruptedException"/>
    /// is thrown; any later call on a closed channel throws <see cref="AlreadyClosedException"/>.
    /// </summary>
    public class FakeModel : IModel
    {
        /// <summary>
        /// AMQP reply codes placed in the close reason by ChannelError; the code 530 for a reused
        /// consumer tag is written inline in BasicConsume.
        /// </summary>
        private const ushort NotFound = 404;
        private const ushort AccessRefused = 403;
        private const ushort PreconditionFailed = 406;

        /// <summary>
        /// One delivery awaiting settlement. Consumer is null for a BasicGet without autoAck, so
        /// such entries neither count against the channel prefetch limit nor change any consumer's
        /// Unacked count.
        /// </summary>
        private class Unacked
        {
            public FakeQueue Queue;
            public FakeMessage Message;
            public FakeConsumer Consumer;
        }

        private readonly FakeRabbitServer server;
        /// <summary>
        /// Consumers started on this channel, keyed by tag; a tag need only be unique within this
        /// channel, since each FakeModel has its own dictionary.
        /// </summary>
        private readonly Dictionary<string, FakeConsumer> consumers = new Dictionary<string, FakeConsumer>();
        /// <summary>
        /// Sorted by delivery tag so a multiple settle can take every tag up to a bound and
        /// requeues can be ordered by tag.
        /// </summary>
        private readonly SortedDictionary<ulong, Unacked> unacked = new SortedDictionary<ulong, Unacked>();
        /// <summary>
        /// Shared by consumer deliveries and BasicGet; pre-incremented from 0, so the first tag is
        /// 1 and 0 is never issued, which lets Settle treat 0 with multiple as every outstanding
        /// tag.
        /// </summary>
        private ulong lastDeliveryTag;
        private ushort prefetchPerConsumer;
        /// <summary>
        /// 0 means no channel-wide limit; set by BasicQos with global true.
        /// </summary>
        private ushort prefetchPerChannel;
        /// <summary>
        /// confirmMode and a non-null transaction exclude each other: ConfirmSelect and TxSelect
        /// each fail with 406 if the other is on.
        /// </summary>
        private bool confirmMode;
        /// <summary>
        /// Null while the channel is not transactional; otherwise the publishes and settles
        /// deferred until TxCommit, each wrapped to run under Locked.
        /// </summary>
        private List<Action> transaction;

        public FakeModel(FakeRabbitServer server, int channelNumber)
        {
            this.server = server;
            ChannelNumber = channelNumber;
        }

        public int ChannelNumber { get; }
        public ShutdownEventArgs CloseReason { get; private set; }
        public IBasicConsumer DefaultConsumer { get; set; }
        public bool IsClosed => CloseReason != null;
        public bool IsOpen => CloseReason == null;
        /// <summary>
        /// Stays 0 until ConfirmSelect sets it to 1; each confirmed publish takes the current value
        /// and advances it.
        /// </summary>
        public ulong NextPublishSeqNo { get; private set; }
        public TimeSpan ContinuationTimeout { get; set; } = TimeSpan.FromSeconds(20);

        public event EventHandler<BasicAckEventArgs> BasicAcks;
        public event EventHandler<BasicNackEventArgs> BasicNacks;
        public event EventHandler<EventArgs> BasicRecoverOk;
        public event EventHandler<BasicReturnEventArgs> BasicReturn;
        public event EventHandler<CallbackExceptionEventArgs> CallbackException;
        public event EventHandler<FlowControlEventArgs> FlowControl;
        public event EventHandler<ShutdownEventArgs> ModelShutdown;

        /// <summary>
        /// Counts only entries with a consumer, so BasicGet deliveries never use channel prefetch
        /// room. Example: with prefetchPerChannel 2 and two consumer deliveries unacked this is
        /// false; after one ack it is true again.
        /// </summary>
        internal bool HasChannelPrefetchRoom =>
            prefetchPerChannel == 0 || unacked.Values.Count(u => u.Consumer != null) < prefetchPerChannel;

        #region Server-side bookkeeping (called under the server's SyncRoot)

        /// <summary>
        /// Issues the next delivery tag; only a delivery to a consumer is tracked and counted
        /// against that consumer, so with a null consumer the tag is spent but nothing can later
        /// settle it.
        /// </summary>
        internal ulong RecordDelivery(FakeQueue queue, FakeMessage message, FakeConsumer consumer)
        {
            var deliveryTag = ++lastDeliveryTag;
            if (consumer != null)
            {
                unacked[deliveryTag] = new Unacked { Queue = queue, Message = message, Consumer = consumer };
                consumer.Unacked++;
            }
            return deliveryTag;
        }

        internal void ForgetConsumer(string consumerTag) => consumers.Remove(consumerTag);

        /// <summary>
        /// Exceptions from the client consumer are caught and raised as CallbackException with the
        /// context OnBasicDeliver instead of leaving Deliver; with no handler attached the
        /// exception is dropped.
        /// </summary>
        internal void Deliver(FakeConsumer consumer, ulong deliveryTag, FakeMessage message)
        {
            try
            {
                consumer.Consumer.HandleBasicDeliver(consumer.Tag, deliveryTag, message.Redelivered,
                    message.Exchange, message.RoutingKey, message.Properties, message.Body);
            }
            catch (Exception e)
            {
                CallbackException?.Invoke(this, CallbackExceptionEventArgs.Build(e, "OnBasicDeliver"));
            }
        }

        #endregion

        /// <summary>
        /// Wraps every channel operation: the closed check and the action run under the server's
        /// SyncRoot, while callbacks the action collects run in finally after the lock is left, so
        /// client code never runs with the lock held and still runs when the action throws.
        /// </summary>
        private T Locked<T>(Func<List<Action>, T> action)
        {
            var callbacks = new List<Action>();
            try
            {
                lock (server.SyncRoot)
                {
                    // Checked inside the lock so a concurrent close is seen; the exception carries
                    // the reason the channel was closed with.
                    if (IsClosed)
                        throw new AlreadyClosedException(CloseReason);
                    return action(callbacks);
                }
            }
            finally
            {
                // Also after a channel error, so consumers and listeners hear of the shutdown.
                FakeRabbitServer.Run(callbacks);
            }
        }

        private void Locked(Action<List<Action>> action) => Locked<object>(callbacks => { action(callbacks); return null; });

        /// <summary>Closes the channel as a broker does on a channel error and returns the exception to throw.</summary>
        private OperationInterruptedException ChannelError(ushort replyCode, string replyText, List<Action> callbacks)
        {
            // The initiator is Peer, as when the broker closes a channel; the channel is shut
            // within the current lock and its shutdown callbacks are queued before the caller
            // throws the returned exception out of Locked.
            var reason = new ShutdownEventArgs(ShutdownInitiator.Peer, replyCode, replyText, null);
            Shutdown(reason, callbacks);
            return new OperationInterruptedException(reason);
        }

        private FakeQueue ExistingQueue(string queue, List<Action> callbacks)
        {
            // A null name looks up the empty name; the error text still shows the name as given.
            if (!server.Queues.TryGetValue(queue ?? "", out var found))
                throw ChannelError(NotFound, $"NOT_FOUND - no queue '{queue}' in vhost '/'", callbacks);
            return found;
        }

        private FakeExchange ExistingExchange(string exchange, List<Action> callbacks)
        {
            // The empty name is the default exchange, so publishing with a null or empty exchange
            // needs it registered in server.Exchanges.
            if (!server.Exchanges.TryGetValue(exchange ?? "", out var found))
                throw ChannelError(NotFound, $"NOT_FOUND - no exchange '{exchange}' in vhost '/'", callbacks);
            return found;
        }

        // Runs now, or at TxCommit when the channel is transactional.
        private void InTransaction(Action<List<Action>> action, List<Action> callbacks)
        {
            // The deferred closure goes through Locked again at commit, so it takes the lock anew,
            // fails with AlreadyClosedException if the channel closed meanwhile and runs its own
            // callbacks.
            if (transaction != null)
                transaction.Add(() => Locked(action));
            else
                action(callbacks);
        }

        #region Exchanges

        public void ExchangeDeclare(string exchange, string type, bool durable, bool autoDelete, IDictionary<string, object> arguments)
        {
            Locked(callbacks =>
            {
                // Redeclaring keeps the existing exchange unchanged, whatever type, flags or
                // arguments this call passes.
                if (!server.Exchanges.ContainsKey(exchange))
                    server.Exchanges[exchange] = new FakeExchange(exchange, type, durable, autoDelete, arguments);
            });
        }

        /// <summary>
        /// The NoWait variants make the same synchronous call, as nothing here waits for a reply.
        /// </summary>
        public void ExchangeDeclareNoWait(string exchange, string type, bool durable, bool autoDelete, IDictionary<string, object> arguments) =>
            ExchangeDeclare(exchange, type, durable, autoDelete, arguments);

        /// <summary>
        /// Only checks existence: a missing exchange closes the channel with 404.
        /// </summary>
        public void ExchangeDeclarePassive(string exchange) => Locked(callbacks => ExistingExchange(exchange, callbacks));

        public void ExchangeDelete(string exchange, bool ifUnused)
        {
            Locked(callbacks =>
            {
                // Deleting a missing exchange is a no-op; ifUnused looks only at bindings this
                // exchange holds as source.
                if (!server.Exchanges.TryGetValue(exchange, out var found))
                    return;
                if (ifUnused && found.Bindings.Count > 0)
                    throw ChannelError(PreconditionFailed, $"PRECONDITION_FAILED - exchange '{exchange}' in vhost '/' in use", callbacks);
                server.Exchanges.Remove(exchange);
                // Then bindings naming it as destination are dropped; true is the same flag
                // FakeBinding takes for exchange destinations.
                server.RemoveBindingsTo(exchange, true);
            });
        }

        public void ExchangeDeleteNoWait(string exchange, bool ifUnused) => ExchangeDelete(exchange, ifUnused);

        public void ExchangeBind(string destination, string source, string routingKey, IDictionary<string, object> arguments)
        {
            Locked(callbacks =>
            {
                // Destination is checked before source, so if both are missing the 404 names the
                // destination.
                ExistingExchange(destination, callbacks);
                AddBinding(ExistingExchange(source, callbacks), new FakeBinding(destination, true, routingKey, arguments));
            });
        }

        public void ExchangeBindNoWait(string destination, string source, string routingKey, IDictionary<string, object> arguments) =>
            ExchangeBind(destination, source, routingKey, arguments);

        public void ExchangeUnbind(string destination, string source, string routingKey, IDictionary<string, object> arguments)
        {
            // Neither destination nor source must exist here; a missing source is simply ignored
            // by RemoveBinding.
            Locked(callbacks => RemoveBinding(source, new FakeBinding(destination, true, routingKey, arguments)));
        }

        public void ExchangeUnbindNoWait(string destination, string source, string routingKey, IDictionary<string, object> arguments) =>
            ExchangeUnbind(destination, source, routingKey, arguments);

        private static void AddBinding(FakeExchange exchange, FakeBinding binding)
        {
            // A binding matching an existing one by SameAs is not added again, so repeated binds
            // change nothing.
            if (!exchange.Bindings.Any(b => b.SameAs(binding)))
                exchange.Bindings.Add(binding);
        }

        private void RemoveBinding(string source, FakeBinding binding)
        {
            if (!server.Exchanges.TryGetValue(source, out var exchange))
                return;
            exchange.Bindings.RemoveAll(b => b.SameAs(binding));
            // An auto-delete exchange goes away, with the bindings to it, when its last outgoing
            // binding is removed.
            if (exchange.AutoDelete && exchange.Bindings.Count == 0)
            {
                server.Exchanges.Remove(source);
                server.RemoveBindingsTo(source, true);
            }
        }

        #endregion

        #region Queues

        public QueueDeclareOk QueueDeclare(string queue, bool durable, bool exclusive, bool autoDelete, IDictionary<string, object> arguments)
        {
            return Locked(callbacks =>
            {
                // As on a broker, an empty name asks for a server-named queue.
                var name = string.IsNullOrEmpty(queue) ? "amq.gen-" + Guid.NewGuid().ToString("N") : queue;
                // A new queue records this channel as its owner, which the exclusive checks here,
                // in BasicConsume and in Shutdown rely on.
                if (!server.Queues.TryGetValue(name, out var found))
                {
                    found = new FakeQueue(name, durable, exclusive, autoDelete, arguments, this);
                    server.Queues[name] = found;
                }
                else if (found.Exclusive && found.Owner != this)
                {
                    // Redeclaring another channel's exclusive queue closes this channel;
                    // redeclaring one's own, or any non-exclusive queue, keeps it unchanged.
                    throw ChannelError(AccessRefused, $"RESOURCE_LOCKED - cannot obtain exclusive access to locked queue '{name}' in vhost '/'", callbacks);
                }
                // The counts are ready messages and consumers; messages delivered but
                // unacknowledged are not included.
                return new QueueDeclareOk(name, (uint)found.Messages.Count, (uint)found.Consumers.Count);
            });
        }

        public void QueueDeclareNoWait(string queue, bool durable, bool exclusive, bool autoDelete, IDictionary<string, object> arguments) =>
            QueueDeclare(queue, durable, exclusive, autoDelete, arguments);

        public QueueDeclareOk QueueDeclarePassive(string queue)
        {
            return Locked(callbacks =>
            {
                var found = ExistingQueue(queue, callbacks);
                return new QueueDeclareOk(found.Name, (uint)found.Messages.Count, (uint)found.Consumers.Count);
            });
        }

        /// <summary>
        /// Goes through the passive declare, so a missing queue closes the channel with 404.
        /// </summary>
        public uint MessageCount(string queue) => QueueDeclarePassive(queue).MessageCount;

        public uint ConsumerCount(string queue) => QueueDeclarePassive(queue).ConsumerCount;

        public uint QueueDelete(string queue, bool ifUnused, bool ifEmpty)
        {
            return Locked(callbacks =>
            {
                // A missing queue gives 0 without error, unlike the passive checks; ifUnused is
                // tested before ifEmpty.
                if (!server.Queues.TryGetValue(queue, out var found))
                    return 0u;
                if (ifUnused && found.Consumers.Count > 0)
                    throw ChannelError(PreconditionFailed, $"PRECONDITION_FAILED - queue '{queue}' in vhost '/' in use", callbacks);
                if (ifEmpty && found.Messages.Count > 0)
                    throw ChannelError(PreconditionFailed, $"PRECONDITION_FAILED - queue '{queue}' in vhost '/' not empty", callbacks);
                // Counted before deletion, so the result is the number of ready messages deleted.
                var count = (uint)found.Messages.Count;
                server.DeleteQueue(found, callbacks);
                return count;
            });
        }

        public void QueueDeleteNoWait(string queue, bool ifUnused, bool ifEmpty) => QueueDelete(queue, ifUnused, ifEmpty);

        public uint QueuePurge(string queue)
        {
            return Locked(callbacks =>
            {
                var found = ExistingQueue(queue, callbacks);
                // Only ready messages are purged; those out on a channel unacknowledged stay
                // tracked and may be requeued later.
                var count = (uint)found.Messages.Count;
                found.Messages.Clear();
                return count;
            });
        }

        public void QueueBind(string queue, string exchange, string routingKey, IDictionary<string, object> arguments)
        {
            Locked(callbacks =>
            {
                // The queue is checked before the exchange, so the 404 names the queue when both
                // are missing.
                ExistingQueue(queue, callbacks);
                AddBinding(ExistingExchange(exchange, callbacks), new FakeBinding(queue, false, routingKey, arguments));
            });
        }

        public void QueueBindNoWait(string queue, string exchange, string routingKey, IDictionary<string, object> arguments) =>
            QueueBind(queue, exchange, routingKey, arguments);

        public void QueueUnbind(string queue, string exchange, string routingKey, IDictionary<string, object> arguments)
        {
            Locked(callbacks => RemoveBinding(exchange, new FakeBinding(queue, false, routingKey, arguments)));
        }

        #endregion

        #region Publishing

        public IBasicProperties CreateBasicProperties() => new BasicProperties();

        /// <summary>
        /// Each batched publish goes through this channel's BasicPublish, so confirm numbering and
        /// transaction deferral apply to each one.
        /// </summary>
        public IBasicPublishBatch CreateBasicPublishBatch() => new FakeBasicPublishBatch(this);

        public void BasicPublish(string exchange, string routingKey, bool mandatory, IBasicProperties basicProperties, byte[] body)
        {
            // Missing properties are replaced so routing can read Headers.
            var properties = basicProperties ?? CreateBasicProperties();
            // The body is copied, as sending it over the wire would, so the caller may reuse its array.
            var bodyCopy = body == null ? new byte[0] : (byte[])body.Clone();
            Locked(callbacks =>
            {
                // The sequence number is taken before the publish runs, so a publish that fails
                // still uses one up. Example: after ConfirmSelect the first publish is acked with
                // tag 1 and NextPublishSeqNo becomes 2.
                ulong seqNo = 0;
                if (confirmMode)
                    seqNo = NextPublishSeqNo++;
                // Null exchange and routing key become empty strings; with a transaction open this
                // only queues the publish.
                InTransaction(inner => Publish(exchange ?? "", routingKey ?? "", mandatory, properties, bodyCopy, inner), callbacks);
                // The ack is queued after the publish's own callbacks, and only when Publish did
                // not throw.
                if (confirmMode)
                    callbacks.Add(() => BasicAcks?.Invoke(this, new BasicAckEventArgs { DeliveryTag = seqNo, Multiple = false }));
            });
        }

        private void Publish(string exchange, string routingKey, bool mandatory, IBasicProperties properties, byte[] body, List<Action> callbacks)
        {
            // A missing exchange closes the channel with 404 before any routing.
            ExistingExchange(exchange, callbacks);
            var queues = server.Route(exchange, routingKey, properties.Headers);
            // An unroutable message is dropped; with mandatory it is first handed back through
            // BasicReturn with reply code 312.
            if (queues.Count == 0)
            {
                if (mandatory)
                    callbacks.Add(() => BasicReturn?.Invoke(this, new BasicReturnEventArgs
                    {
                        ReplyCode = 312,
                        ReplyText = "NO_ROUTE",
                        Exchange = exchange,
                        RoutingKey = routingKey,
                        BasicProperties = properties,
                        Body = body
                    }));
                return;
            }

            foreach (var queue in queues)
            {
                // Each routed queue gets its own FakeMessage over the same properties and body
                // array, so a per-message flag such as Redelivered stays separate between copies.
                queue.Messages.AddLast(new FakeMessage(exchange, routingKey, properties, body));
                // Dispatch is asked for each queue right after its enqueue, inside the same lock
                // and callback list.
                server.Dispatch(queue, callbacks);
            }
        }

        public void ConfirmSelect()
        {
            Locked(callbacks =>
            {
                if (transaction != null)
                    throw ChannelError(PreconditionFailed, "PRECONDITION_FAILED - cannot switch from tx to confirm mode", callbacks);
                // Calling again keeps the current sequence number instead of restarting at 1.
                if (!confirmMode)
                {
                    confirmMode = true;
                    NextPublishSeqNo = 1;
                }
            });
        }

        // Every publish is confirmed as it is made, so waiting never times out.
        public bool WaitForConfirms() => WaitForConfirms(TimeSpan.Zero, out _);

        public bool WaitForConfirms(TimeSpan timeout) => WaitForConfirms(timeout, out _);

        /// <summary>
        /// Throws unless confirm mode is on; otherwise returns true at once and ignores timeout,
        /// since every publish was acked when made.
        /// </summary>
        public bool WaitForConfirms(TimeSpan timeout, out bool timedOut)
        {
            if (!confirmMode)
                throw new InvalidOperationException("Confirms not selected");
            timedOut = false;
            return true;
        }

        /// <summary>
        /// Never fails in confirm mode, as WaitForConfirms always returns true there.
        /// </summary>
        public void WaitForConfirmsOrDie() => WaitForConfirms();

        public void WaitForConfirmsOrDie(TimeSpan timeout) => WaitForConfirms(timeout);

        #endregion

        #region Consuming

        /// <summary>
        /// prefetchSize is ignored; a prefetchCount of 0 leaves that limit off.
        /// </summary>
        public void BasicQos(uint prefetchSize, ushort prefetchCount, bool global)
        {
            Locked(callbacks =>
            {
                // Per-consumer limits apply to consumers started afterwards; a channel-wide limit at once.
                if (global)
                    prefetchPerChannel = prefetchCount;
                else
                    prefetchPerConsumer = prefetchCount;
                // Queues this channel consumes from are dispatched again so a raised channel limit
                // takes effect at once; the list is a snapshot taken first.
                foreach (var queue in consumers.Values.Select(c => c.Queue).Distinct().ToList())
                    server.Dispatch(queue, callbacks);
            });
        }

        public string BasicConsume(string queue, bool autoAck, string consumerTag, bool noLocal, bool exclusive, IDictionary<string, object> arguments, IBasicConsumer consumer)
        {
            return Locked(callbacks =>
            {
                // Checks in order: queue exists (404), tag free on this channel (530), queue not
                // exclusive to another channel (403), no exclusive-consumer conflict (403); each
                // failure closes the channel.
                var found = ExistingQueue(queue, callbacks);
                // An empty tag gets a generated one, which is returned to the caller.
                var tag = string.IsNullOrEmpty(consumerTag) ? "amq.ctag-" + Guid.NewGuid().ToString("N") : consumerTag;
                if (consumers.ContainsKey(tag))
                    throw ChannelError(530, $"NOT_ALLOWED - attempt to reuse consumer tag '{tag}'", callbacks);
                if (found.Exclusive && found.Owner != this)
                    throw ChannelError(AccessRefused, $"RESOURCE_LOCKED - cannot obtain exclusive access to locked queue '{queue}' in vhost '/'", callbacks);
                // An exclusive consumer is refused if the queue already has any consumer, and any
                // consumer is refused while an exclusive one is present.
                if (found.Consumers.Any(c => c.Exclusive) || (exclusive && found.Consumers.Count > 0))
                    throw ChannelError(AccessRefused, $"ACCESS_REFUSED - queue '{queue}' in vhost '/' in exclusive use", callbacks);

                // The per-consumer prefetch in force now is fixed into the consumer, so later
                // non-global BasicQos calls leave it unchanged.
                var fakeConsumer = new FakeConsumer(tag, found, autoAck, exclusive, prefetchPerConsumer, consumer, this);
                consumers[tag] = fakeConsumer;
                found.Consumers.Add(fakeConsumer);
                // ConsumeOk is queued before Dispatch adds anything, so the client hears of the
                // tag ahead of any delivery collected in this call.
                callbacks.Add(() => consumer.HandleBasicConsumeOk(tag));
                server.Dispatch(found, callbacks);
                return tag;
            });
        }

        public void BasicCancel(string consumerTag)
        {
            Locked(callbacks =>
            {
                // An unknown tag is ignored; the cancelled consumer's unacked messages stay on the
                // channel until settled.
                if (!consumers.TryGetValue(consumerTag, out var consumer))
                    return;
                RemoveConsumer(consumer, callbacks);
                callbacks.Add(() => consumer.Consumer.HandleBasicCancelOk(consumerTag));
            });
        }

        private void RemoveConsumer(FakeConsumer consumer, List<Action> callbacks)
        {
            consumers.Remove(consumer.Tag);
            consumer.Queue.Consumers.Remove(consumer);
            // An auto-delete queue is deleted when its last consumer leaves, if it is still
            // registered with the server.
            if (consumer.Queue.AutoDelete && consumer.Queue.Consumers.Count == 0 && server.Queues.ContainsKey(consumer.Queue.Name))
                server.DeleteQueue(consumer.Queue, callbacks);
        }

        public BasicGetResult BasicGet(string queue, bool autoAck)
        {
            return Locked(callbacks =>
            {
                var found = ExistingQueue(queue, callbacks);
                // An empty queue gives null.
                if (found.Messages.Count == 0)
                    return null;
                var message = found.Messages.First.Value;
                found.Messages.RemoveFirst();
                // Takes from the same counter as consumer deliveries; with autoAck the message is
                // gone and its tag can't be settled.
                var deliveryTag = ++lastDeliveryTag;
                if (!autoAck)
                    unacked[deliveryTag] = new Unacked { Queue = found, Message = message };
                // The count in the result is the number of messages left after this one was taken.
                return new BasicGetResult(deliveryTag, message.Redelivered, message.Exchange, message.RoutingKey,
                    (uint)found.Messages.Count, message.Properties, message.Body);
            });
        }

        public void BasicAck(ulong deliveryTag, bool multiple) =>
            Settle(deliveryTag, multiple, false);

        public void BasicNack(ulong deliveryTag, bool multiple, bool requeue) =>
            Settle(deliveryTag, multiple, requeue);

        public void BasicReject(ulong deliveryTag, bool requeue) =>
            Settle(deliveryTag, false, requeue);

        // Ack, nack and reject: the settled messages leave the channel, and go back to the front
        // of their queue when requeued. Settling may free prefetch room, so queues are dispatched again.
        private void Settle(ulong deliveryTag, bool multiple, bool requeue)
        {
            // In a transaction the tag check is deferred too, so an unknown tag is only reported
            // at TxCommit.
            Locked(callbacks => InTransaction(inner =>
            {
                List<ulong> tags;
                // With multiple, 0 settles every outstanding tag, otherwise all up to the given
                // one. Example: tags 3, 5 and 8 outstanding and BasicAck(5, true) settles 3 and 5,
                // leaving 8; a bound below all of them settles nothing without error. A single
                // unknown tag closes the channel with 406.
                if (multiple)
                    tags = unacked.Keys.Where(t => deliveryTag == 0 || t <= deliveryTag).ToList();
                else if (unacked.ContainsKey(deliveryTag))
                    tags = new List<ulong> { deliveryTag };
                else
                    throw ChannelError(PreconditionFailed, $"PRECONDITION_FAILED - unknown delivery tag {deliveryTag}", inner);
                Release(tags, requeue, inner);
            }, callbacks));
        }

        private void Release(IEnumerable<ulong> tags, bool requeue, List<Action> callbacks)
        {
            var queues = new List<FakeQueue>();
            // Requeued in reverse so that they keep their order at the front of the queue.
            foreach (var tag in tags.OrderByDescending(t => t).ToList())
            {
                var entry = unacked[tag];
                unacked.Remove(tag);
                if (entry.Consumer != null)
                    entry.Consumer.Unacked--;
                // A message whose queue was deleted meanwhile is dropped rather than requeued;
                // requeued ones are marked Redelivered. Example: tags 3 and 5 from one queue are
                // put back 5 then 3, leaving 3 at the head followed by 5.
                if (requeue && server.Queues.ContainsKey(entry.Queue.Name))
                {
                    entry.Message.Redelivered = true;
                    entry.Queue.Messages.AddFirst(entry.Message);
                }
                if (!queues.Contains(entry.Queue))
                    queues.Add(entry.Queue);
            }
            // Besides the queues touched, every queue with a consumer on this channel is
            // dispatched, since freed channel prefetch room can let any of them deliver again.
            foreach (var queue in server.Queues.Values.Where(q => queues.Contains(q) || q.Consumers.Any(c => c.Model == this)).ToList())
                server.Dispatch(queue, callbacks);
        }

        public void BasicRecover(bool requeue)
        {
            // RabbitMQ requeues the unacknowledged messages whatever requeue says.
            Locked(callbacks =>
            {
                // Every outstanding tag, from consumers and BasicGet alike, is requeued and marked
                // Redelivered.
                Release(unacked.Keys.ToList(), true, callbacks);
                // BasicRecoverOk is raised after the lock is released, following any callbacks
                // collected by the redispatch.
                callbacks.Add(() => BasicRecoverOk?.Invoke(this, EventArgs.Empty));
            });
        }

        public void BasicRecoverAsync(bool requeue) => BasicRecover(requeue);

        #endregion

        #region Transactions

        public void TxSelect()
        {
            Locked(callbacks =>
            {
                if (confirmMode)
                    throw ChannelError(PreconditionFailed, "PRECONDITION_FAILED - cannot switch from confirm to tx mode", callbacks);
                // Selecting again keeps the pending work.
                if (transaction == null)
                    transaction = new List<Action>();
            });
        }

        public void TxCommit()
        {
            // The pending work is snapshotted and cleared under the lock; a non-transactional
            // channel is closed with 406.
            var pending = Locked(callbacks =>
            {
                if (transaction == null)
                    throw ChannelError(PreconditionFailed, "PRECONDITION_FAILED - channel is not transactional", callbacks);
                var work = transaction.ToList();
                transaction.Clear();
                return work;
            });
            // Run outside the lock with the transaction briefly set aside, so the work happens now.
            var saved = transaction;
            // With transaction null, each replayed closure's InTransaction runs it at once instead
            // of queueing it again; the list is restored in finally, also when a step throws, in
            // which case the steps after it are not run.
            transaction = null;
            try
            {
                // Each step takes the lock separately, so other channels' calls may interleave
                // between replayed steps.
                foreach (var work in pending)
                    work();
            }
            finally
            {
                transaction = saved;
            }
        }

        public void TxRollback()
        {
            Locked(callbacks =>
            {
                if (transaction == null)
                    throw ChannelError(PreconditionFailed, "PRECONDITION_FAILED - channel is not transactional", callbacks);
                // Discards the deferred publishes and settles; the channel stays transactional.
                transaction.Clear();
            });
        }

        #endregion

        #region Closing

        public void Close() => Close(Constants.ReplySuccess, "Goodbye");

        /// <summary>
        /// Goes through Locked, so closing an already closed channel throws AlreadyClosedException.
        /// </summary>
        public void Close(ushort replyCode, string replyText)
        {
            Locked(callbacks => Shutdown(new ShutdownEventArgs(ShutdownInitiator.Application, replyCode, replyText, null), callbacks));
        }

        public void Abort() => Abort(Constants.ReplySuccess, "Goodbye");

        public void Abort(ushort replyCode, string replyText)
        {
            // Unlike Close, aborting an already closed channel is not an error.
            var callbacks = new List<Action>();
            // Takes the lock directly rather than through Locked, skipping the closed check;
            // callbacks still run after the lock is released.
            lock (server.SyncRoot)
            {
                if (IsOpen)
                    Shutdown(new ShutdownEventArgs(ShutdownInitiator.Application, replyCode, replyText, null), callbacks);
            }
            FakeRabbitServer.Run(callbacks);
        }

        /// <summary>
        /// Disposing an already closed channel does not throw, as it aborts.
        /// </summary>
        public void Dispose() => Abort();

        /// <summary>
        /// Closes the channel: its consumers go, unacknowledged messages are requeued and queues
        /// it declared exclusive are deleted. Call under SyncRoot.
        /// </summary>
        private void Shutdown(ShutdownEventArgs reason, List<Action> callbacks)
        {
            // Set first so the channel counts as closed for everything that follows and for any
            // later call.
            CloseReason = reason;
            var closedConsumers = consumers.Values.ToList();
            // Consumers go before the requeue, so requeued messages are not delivered back to this
            // channel's consumers; removing one can auto-delete its queue.
            foreach (var consumer in closedConsumers)
                RemoveConsumer(consumer, callbacks);
            // Requeued messages are marked Redelivered; those whose queue is gone are dropped.
            Release(unacked.Keys.ToList(), true, callbacks);
            // Only queues declared exclusive by this channel go; the set is fixed before any is
            // deleted.
            foreach (var queue in server.Queues.Values.Where(q => q.Exclusive && q.Owner == this).ToList())
                server.DeleteQueue(queue, callbacks);

            // Notifications are queued last: each removed consumer gets HandleModelShutdown, then
            // ModelShutdown fires, all after the caller releases the lock.
            foreach (var consumer in closedConsumers)
                callbacks.Add(() => consumer.Consumer.HandleModelShutdown(this, reason));
            callbacks.Add(() => ModelShutdown?.Invoke(this, reason));
        }

        #endregion
    }
}
