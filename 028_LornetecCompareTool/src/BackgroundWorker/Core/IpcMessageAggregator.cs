/*
 * Gathers single-file-path messages that arrive close together and turns each burst into one
 * multi-file message. Callers push messages through Handle into a subject. The subject is buffered
 * until it has been quiet for the aggregation window, and the batch is then raised through
 * IpcMessageReceived. If any message in a batch asked to run, the whole batch becomes a one-click
 * request; otherwise it becomes a many-file comparison.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Lornetec.ExceptionHandling;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.Utilities.NetStandard.Collections;
using QuickCompareSettings = Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

namespace Lornetec.CompareTool.BackgroundWorker.Core;

internal class IpcMessageAggregator : IDisposable
{
        public event EventHandler<IpcMessage>? IpcMessageReceived;

        /// <summary>
        /// How long the subject waits to collect messages before raising the event.
        /// </summary>
        public TimeSpan AggregationWindow { get => aggregationWindow; }

        private readonly Subject<IpcMessage.SingleFilePath> subject = new();
        private readonly TimeSpan aggregationWindow;
        
        public IpcMessageAggregator(TimeSpan aggregationWindow)
        {
            this.aggregationWindow = aggregationWindow;
            
            // Each buffer closes once no message has arrived for the window, so the quiet gap is
            // what ends a batch, not a fixed interval. With a 500 ms window, messages at 0, 100
            // and 200 ms close together at about 700 ms as one list of three. The event fires from
            // the throttle's timer rather than from the thread that called Handle.
            subject.Buffer(subject.Throttle(aggregationWindow))
                .Where(x => x.Any())
                .Subscribe(a =>
                {
                    var immutableList = a.Select(f => f.Value.ToString()).AsImmutableList();
                    // One message with Run set is enough to turn the whole batch into a one-click
                    // request.
                    var isOneClick = a.Any(m => m.Run);
                    
                    var comparisonSource = StartArgSource.TestHarness.ToString();
                    
                    IpcMessage ipcMessage = isOneClick
                        ? new IpcMessage.OneClickMany(immutableList, new QuickCompareSettings.CompareAction(null),
                            comparisonSource)
                        : new IpcMessage.ComparisonManyFiles(immutableList, null, comparisonSource);
                    
                    IpcMessageReceived?.Invoke(this, ipcMessage);
                });
        }

        /// <summary>
        /// Handlers run later, once the window has passed.
        /// </summary>
        public void Handle(IpcMessage.SingleFilePath message)
        {
            subject.OnNext(message);
        }

        public void Dispose()
        {
            subject.Dispose();
        }
}
