using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.AMQP.Connections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.AMQP.Consumers
{
    /// <summary>
    /// Represents a group of <see cref="Consumer"/>s that will be run together on the same connection.
    /// How the group stops is decided by <see cref="StoppingBehaviour"/>.
    /// </summary>
    public class ConsumerGroup : Consumer
    {
        #region Constructor

        public ConsumerGroup(
            IEnumerable<Consumer> consumers,
            StoppingBehaviourKind stoppingBehaviour = StoppingBehaviourKind.WaitForAllConsumersToFinish)
        {
            // The group keeps its consumers as a read-only collection; it cannot be changed once
            // the group is built.
            Consumers = consumers.AssertAllNotNull().ToReadOnlyCollection();
            StoppingBehaviour = stoppingBehaviour;
        }


        /// <summary>
        /// This overload puts the stopping behaviour first because a params array must come last.
        /// The cast sends the call to the IEnumerable constructor instead of back into this one.
        /// </summary>
        public ConsumerGroup(
            StoppingBehaviourKind stoppingBehaviour = StoppingBehaviourKind.WaitForAllConsumersToFinish,
            params Consumer[] consumers) : this((IEnumerable<Consumer>) consumers, stoppingBehaviour) { }

        #endregion

        #region Properties

        /// <summary>
        /// One or more <see cref="Consumer"/>s - all defined and configured within your application - that are 
        /// all suitable for running on the same underlying <see cref="Connection"/>.
        /// </summary>
        public ReadOnlyCollection<Consumer> Consumers { get; }

        /// <summary>
        /// How this group behaves once the first <see cref="Consumer"/> finishes.
        /// </summary>
        public StoppingBehaviourKind StoppingBehaviour { get; }

        #endregion

        #region General Behaviour

        protected sealed override async Task ConsumeFromConnection(Connection connection, 
            System.Threading.CancellationToken cancellationToken)
        {
            // Do we just need to wait for everything to finish?
            if (StoppingBehaviour == StoppingBehaviourKind.WaitForAllConsumersToFinish)
            {
                // Every consumer shares the caller's token. WhenAll waits for every task, so a
                // failure in one consumer only surfaces after all the others have also ended.
                await Task.WhenAll(
                    Consumers.Select(consumer => consumer.Consume(connection, cancellationToken))).ConfigureAwait(true);

                return;
            }

            // NOTE: anything below here is StoppingBehaviourKind.CancelConsumersWhenFirstConsumerFinishes.

            using var cancellationTokenSource = new System.Threading.CancellationTokenSource();

            // ToArray starts each consumer exactly once, here. Without it, each enumeration of the
            // Select would call Consume again and start a second set of consumers.
            var tasks = Consumers.Select(consumer =>
                consumer.Consume(connection, cancellationToken.Or(cancellationTokenSource.Token))).ToArray();

            // Wait for the first consumer to complete - It's the responsibility of the caller to design non-terminating
            // consumers that behave sanely in the presence of OperationCancelledException. In this case, it's usually
            // going to be because the message queue that one of the Consumers were waiting on died for some reason,
            // or some error occurred that they were not designed to deal with.
            await Task.WhenAny(tasks).ConfigureAwait(true);

            // If the caller's token caused the first exit, every consumer already sees that
            // cancellation, so the group's own source is not needed. Any exceptions the consumers
            // throw are rethrown unfiltered.
            if (cancellationToken.IsCancellationRequested)
            {
                // Clean up by waiting for all the group to exit
                await Task.WhenAll(tasks).ConfigureAwait(true);

                return;
            }

            // This stops only the remaining consumers. It does not touch the caller's token.
            cancellationTokenSource.Cancel();

            // Cancellations caused by the group's own source are expected and swallowed here. Any
            // other exception from a consumer still propagates.
            try
            {
                // Clean up by waiting for all the group to exit
                await Task.WhenAll(tasks).ConfigureAwait(true);
            }
            catch (System.OperationCanceledException)
            {
            }

            // But make sure we throw in the event we were the "first" consumer to cancel.
            cancellationToken.ThrowIfCancellationRequested();
        }

        #endregion

        #region Non-Trivial Public Types

        public enum StoppingBehaviourKind
        {
            CancelConsumersWhenFirstConsumerFinishes,
            WaitForAllConsumersToFinish
        }

        #endregion
    }
}
