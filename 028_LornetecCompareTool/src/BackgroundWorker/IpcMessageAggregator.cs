using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Utilities.NetStandard.Collections;
using System.Linq;

namespace Lornetec.CompareTool.BackgroundWorker
{
    /// <summary>
    /// Aggregates single file messages into comparison manu messages.
    /// </summary>
    internal class IpcMessageAggregator : IDisposable
    {
        /// <summary>
        /// The event invoked when a aggregated message is received.
        /// </summary>
        public event EventHandler<IpcMessage.ComparisonManyFiles> IpcMessageReceived;

        private readonly Subject<IpcMessage.SingleFilePath> m_Messages = new Subject<IpcMessage.SingleFilePath>();

        private readonly TimeSpan m_AggregationWindow;

        /// <summary>
        /// The aggregation window.
        /// </summary>
        public TimeSpan AggregationWindow => m_AggregationWindow;

        /// <summary>
        /// Initializes a new <see cref="IpcMessageAggregator"/>.
        /// </summary>
        public IpcMessageAggregator(TimeSpan aggregationWindow)
        {
            m_AggregationWindow = aggregationWindow;

            // Buffer closes a batch each time Throttle emits, i.e. once no path has arrived for
            // the whole window, so a steady stream keeps one batch open. Empty batches are dropped
            // by the Where.
            m_Messages
                .Buffer(m_Messages.Throttle(aggregationWindow))
                .Where(x => x.Any())
                .Subscribe(a =>
                {
                    // Paths keep arrival order; one launch with Run set flags the whole batch to
                    // start at once.
                    var message = new IpcMessage.ComparisonManyFiles(
                        a.Select(f => f.Value.ToString()).AsImmutableList(),
                        a.Any(m => m.Run)
                            ? new QuickCompareSettings.CompareAction(null)
                            : null,
                        "Cli"
                    );

                    // Raised on the Throttle scheduler's thread, not the caller of Handle.
                    IpcMessageReceived?.Invoke(this, message);
                });
        }

        /// <summary>
        /// Handles the given <see cref="IpcMessage.SingleFilePath"/> message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void Handle(IpcMessage.SingleFilePath message)
        {
            m_Messages.OnNext(message);
        }

        public void Dispose()
        {
            // Disposing the subject stops further Handle calls from being accepted; the
            // subscription itself is not disposed here.
            m_Messages.Dispose();
        }
    }
}
