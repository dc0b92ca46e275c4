/*
 * Collects consumers into a duplicate-free set and remembers the order in which each was first
 * added, then builds a ConsumerGroup from them. Each consumer is stored under the reference
 * returned by CreateReference, paired with a stamp from a counter that rises on every successful
 * add. One lock guards both the dictionary and the counter, so adds, removes, lookups and
 * snapshots may come from several threads. Enumeration and ToConsumerGroup work on a list copied
 * under that lock and sorted by stamp, so later changes do not alter a snapshot already taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.AMQP.Consumers;
using Lornetec.AMQP.Consumers.RPC;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.AMQP.Helpers
{
    public class ConsumerGroupBuilder : IEnumerable<Consumer>
    {
        public ConsumerGroupBuilder(
            ConsumerGroup.StoppingBehaviourKind stoppingBehaviour =
                ConsumerGroup.StoppingBehaviourKind.WaitForAllConsumersToFinish,
            IEnumerable<Consumer> consumers = null
        )
        {
            StoppingBehaviour = stoppingBehaviour;
            // A null sequence gives an empty builder. A single null item throws before anything is
            // added, because the whole list is checked first.
            if (consumers != null)
            {
                var consumersList = consumers.ToList();
                if (consumersList.Any(item => item == null))
                {
                    throw new ArgumentNullException(nameof(consumers), $"'{nameof(consumers)}' must have no null items.");
                }

                if (consumersList.Any())
                {
                    Add(consumersList);
                }
            }
        }

        public ConsumerGroup.StoppingBehaviourKind StoppingBehaviour { get; set; }
        private readonly object mLock = new object();

        /// <summary>
        /// Stamps are never reused, and removals leave gaps. Adding A (1) and B (2), removing A and
        /// adding A again (3) gives the order B, A.
        /// </summary>
        private int mConsumerStamp;

        /// <summary>
        /// Duplicates are detected through equality of the references from CreateReference, not of
        /// the consumers themselves.
        /// </summary>
        private readonly Dictionary<Reference<Consumer>, int> mConsumerReferencesAndStamps =
            new Dictionary<Reference<Consumer>, int>();

        public ConsumerGroup ToConsumerGroup()
        {
            return new ConsumerGroup(ConsumersInOrderAdded, StoppingBehaviour);
        }

        public bool Add(Consumer consumer)
        {
            return AddInternal(consumer.AssertNotNull());
        }

        private bool AddInternal(Consumer consumer)
        {
            Reference<Consumer> consumerReference;
            lock (mLock)
            {
                consumerReference = consumer.CreateReference();
                if (mConsumerReferencesAndStamps.ContainsKey(consumerReference))
                {
                    // A duplicate keeps its old stamp and position, and the counter is not
                    // advanced.
                    return false;
                }

                mConsumerReferencesAndStamps.Add(consumerReference, ++mConsumerStamp);
            }

            return true;
        }

        public void Add(IEnumerable<Consumer> consumers)
        {
            // Items already present, or repeated within the sequence, are skipped silently. Unlike
            // the single-consumer Add, this overload reports nothing.
            AddInternal(consumers.AssertAllNotNull());
        }

        private void AddInternal(IEnumerable<Consumer> consumers)
        {
            lock (mLock)
            {
                // The sequence is copied once inside the lock, then each item gets the next stamp
                // in sequence order.
                foreach (var consumer in consumers.ToList())
                {
                    var consumerReference = consumer.CreateReference();
                    if (mConsumerReferencesAndStamps.ContainsKey(consumerReference))
                    {
                        continue;
                    }

                    mConsumerReferencesAndStamps.Add(consumerReference, ++mConsumerStamp);
                }
            }
        }


        public void Add(params Consumer[] consumers)
        {
            Add((IEnumerable<Consumer>)consumers);
        }

        public RPCConsumer Add(string exchange, string routingKey, ITaskHandler taskHandler,
            RPCConsumer.QueueingMode queuingMode = RPCConsumer.QueueingMode.UseSharedQueueAndCompeteForMessages)
        {
            var consumer = new RPCConsumer(exchange, routingKey, taskHandler, queuingMode);
            // The consumer was just constructed, so Add is expected to report it as new;
            // Assert.That checks that it did.
            Assert.That(Add(consumer), "added");
            return consumer;
        }

        public bool Contains(Consumer consumer)
        {
            // Null simply yields false, without taking the lock.
            return consumer != null && ContainsInternal(consumer);
        }

        private bool ContainsInternal(Consumer consumer)
        {
            lock (mLock)
            {
                var consumerReference = consumer.CreateReference();
                return mConsumerReferencesAndStamps.ContainsKey(consumerReference);
            }
        }

        public bool Remove(Consumer consumer)
        {
            return consumer != null && RemoveInternal(consumer);
        }

        private bool RemoveInternal(Consumer consumer)
        {
            lock (mLock)
            {
                var consumerReference = consumer.CreateReference();
                return mConsumerReferencesAndStamps.Remove(consumerReference);
            }
        }

        public void Remove(IEnumerable<Consumer> consumers)
        {
            if (consumers != null)
            {
                // Removal is lenient: a null sequence is ignored and null items are filtered out,
                // whereas adding rejects nulls.
                RemoveInternal(consumers.WhereNotNull());
            }
        }

        private void RemoveInternal(IEnumerable<Consumer> consumers)
        {
            lock (mLock)
            {
                foreach (var consumer in consumers.ToList())
                {
                    // Consumers that are not present are ignored, because Dictionary.Remove just
                    // returns false for them.
                    mConsumerReferencesAndStamps.Remove(consumer.CreateReference());
                }
            }
        }

        public void Remove(params Consumer[] consumers)
        {
            Remove((IEnumerable<Consumer>)consumers);
        }

        private List<Consumer> ConsumersInOrderAdded
        {
            get
            {
                lock (mLock)
                {
                    // Sorting by stamp restores insertion order. With stamps B=2, C=5 and A=3, the
                    // list is B, A, C.
                    return mConsumerReferencesAndStamps.OrderBy(referenceAndStamp => referenceAndStamp.Value)
                        .Select(referenceAndStamp => referenceAndStamp.Key.Value).ToList();
                }
            }
        }

        public IEnumerator<Consumer> GetEnumerator()
        {
            // The enumerator runs over a copied list, so adding or removing during enumeration
            // neither throws nor changes what is seen.
            return ConsumersInOrderAdded.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
