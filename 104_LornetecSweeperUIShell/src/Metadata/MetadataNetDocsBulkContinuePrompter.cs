/*
 * Lets a background NetDocuments bulk save block while the Metadata web UI asks the user how to go
 * on after a failed file. Register stores the transport host. Prompt guards against a missing host
 * and against a second prompt while one is waiting. PromptCore then posts a request event on the
 * UI thread, waits for a reply command with the same request id, and turns that reply into a
 * decision. Any path that ends without a usable reply yields Stop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using Lornetec.Sweeper.Types.Dms;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.WebFrame.Abstractions.Transport;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.Sweeper.UI.Shell.Metadata
{
    /// <summary>
    /// Asks the Metadata UI whether a NetDocuments bulk save should continue after a failed file.
    /// The engine calls this synchronously from a background save thread; the user can continue just
    /// the current failed file, skip this file and continue rest, skip rest, or stop.
    /// </summary>
    internal sealed class MetadataNetDocsBulkContinuePrompter : INetDocsBulkContinuePrompter, IPlatformTransportHandlers
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MetadataNetDocsBulkContinuePrompter));
        /// <summary>
        /// Upper bound on how long the save thread blocks waiting for the user; once it elapses the
        /// save gets Stop instead of waiting forever.
        /// </summary>
        private static readonly TimeSpan ResponseTimeout = TimeSpan.FromMinutes(15);

        private TransportHost _transport;
        /// <summary>
        /// 1 while a prompt is waiting and 0 otherwise; it is changed only through Interlocked
        /// calls, so at most one prompt is outstanding at a time.
        /// </summary>
        private int _inFlight;

        public void Register(TransportHost transport)
        {
            _transport = transport;
        }

        public NetDocsBulkContinueDecision Prompt(string fileName, int savedCount, int remainingCount)
        {
            // Read once into a local so a concurrent Register cannot swap the host between the
            // null check and its use.
            var transport = _transport;
            if (transport == null)
            {
                Log.Warn("Transport host not attached; stopping NetDocuments bulk save.");
                return NetDocsBulkContinueDecision.Stop;
            }

            // Atomically moves the flag from 0 to 1; a caller that finds it already at 1 gets Stop
            // rather than a second request.
            if (Interlocked.CompareExchange(ref _inFlight, 1, 0) != 0)
            {
                Log.Warn("NetDocuments bulk-save continue prompt already in flight; stopping re-entrant request.");
                return NetDocsBulkContinueDecision.Stop;
            }

            try
            {
                return PromptCore(transport, fileName, savedCount, remainingCount);
            }
            finally
            {
                // Clears the flag whether PromptCore returned or threw, so a failed prompt does
                // not block every later one.
                Interlocked.Exchange(ref _inFlight, 0);
            }
        }

        private static NetDocsBulkContinueDecision PromptCore(TransportHost transport, string fileName, int savedCount, int remainingCount)
        {
            // A new id per prompt, formatted as 32 hex digits without hyphens; the handler ignores
            // replies that carry any other id.
            var requestId = Guid.NewGuid().ToString("N");
            var tcs = new TaskCompletionSource<NetDocsBulkContinueDecision>(
                TaskCreationOptions.RunContinuationsAsynchronously);

            Action<JToken> handler = payload =>
            {
                if (payload?["requestId"]?.Value<string>() != requestId)
                {
                    return;
                }

                // Missing or null fields read as false, so a reply carrying only the matching id
                // gives a decision with both flags false.
                var continueWithRemaining = payload["continueWithRemaining"]?.Value<bool>() ?? false;
                var applyToRemaining = payload["applyToRemaining"]?.Value<bool>() ?? false;
                // TrySetResult ignores any later matching reply instead of throwing.
                tcs.TrySetResult(new NetDocsBulkContinueDecision(continueWithRemaining, applyToRemaining));
            };

            Dispatcher.UIThread.Invoke(() =>
            {
                transport.OnCommand("netdocs.bulkSaveContinueResult", handler);
                transport.PushEvent("netdocs.bulkSaveContinueRequested", new {
                    requestId,
                    fileName,
                    savedCount,
                    remainingCount,
                });
            });

            try
            {
                // Blocks the calling thread for up to ResponseTimeout; false means no matching
                // reply arrived in time.
                var completed = tcs.Task.Wait(ResponseTimeout);
                if (!completed)
                {
                    Log.Warn("NetDocuments bulk-save continue prompt timed out; stopping.");
                    return NetDocsBulkContinueDecision.Stop;
                }
                return tcs.Task.Result;
            }
            finally
            {
                // Runs after an answer, a timeout or an exception, and re-registers the reply
                // command with a no-op handler on the UI thread once this prompt is finished.
                Dispatcher.UIThread.Invoke(() =>
                {
                    transport.OnCommand("netdocs.bulkSaveContinueResult", _ => { });
                });
            }
        }
    }
}
