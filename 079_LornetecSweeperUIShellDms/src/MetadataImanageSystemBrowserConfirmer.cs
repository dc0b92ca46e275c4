using System;
using System.Threading;
using Avalonia.Threading;
using Lornetec.Dms.Imanage.Auth;
using Lornetec.WebFrame.Abstractions.Transport;
using Lornetec.Sweeper.UI.Shell.Platform;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.Sweeper.UI.Shell.Dms
{
    /// <summary>
    /// Implements <see cref="IImanageSystemBrowserConfirmer"/> over Metadata's
    /// <see cref="TransportHost"/> command/event channels. The confirmation request is pushed to
    /// the web UI as <c>imanage.systemBrowserConfirmRequested</c>, and the user's confirm/cancel/
    /// "don't ask again" answer comes back through the <c>imanage.systemBrowserConfirmResult</c> command.
    /// The transport host is attached via <see cref="Register"/>.
    /// </summary>
    internal sealed class MetadataImanageSystemBrowserConfirmer : IImanageSystemBrowserConfirmer, IPlatformTransportHandlers
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MetadataImanageSystemBrowserConfirmer));

        // How long the confirmation prompt waits for the user before cancelling.
        private static readonly TimeSpan MaximumWait = TimeSpan.FromMinutes(3);

        // Assigned through Register once the transport host exists.
        private TransportHost host;
        /// <summary>
        /// Holds 1 while a prompt is open and 0 otherwise; Confirm flips it with CompareExchange so
        /// only one caller can enter SendAndWait at a time.
        /// </summary>
        private int confirmationInFlight;

        /// <summary>
        /// Called once the <c>TransportHost</c> exists, to pair this instance with transport.
        /// </summary>
        public void Register(TransportHost transport)
        {
            this.host = transport;
        }

        /// <summary>
        /// Pumps a nested Avalonia dispatcher frame so the UI thread stays alive while we wait.
        /// Calls from other threads are marshalled onto the UI thread.
        /// </summary>
        public ImanageSystemBrowserConfirmResult Confirm(string endpointUrl)
        {
            // The nested frame has to run on the UI thread; hop there when called from elsewhere.
            var dispatcher = Dispatcher.UIThread;
            if (!dispatcher.CheckAccess())
            {
                // Blocks the calling thread until the UI thread has finished the whole prompt, so
                // the caller gets the user's answer rather than a pending result.
                return dispatcher.Invoke(() => this.Confirm(endpointUrl));
            }

            // Capture into a local: the host could be cleared by a concurrent shutdown.
            var c = this.host;
            if (c is null)
            {
                Logger.Warn("Transport host not attached; cancelling iManage system-browser sign-in.");
                return ImanageSystemBrowserConfirmResult.Cancelled;
            }

            // One prompt at a time. A second request arriving while we're still waiting on
            // the user gets a free cancel rather than stacking a second JS dialog over the first.
            if (Interlocked.CompareExchange(ref this.confirmationInFlight, 1, 0) != 0)
            {
                Logger.Warn("iManage system-browser confirmation already in flight; cancelling re-entrant request.");
                return ImanageSystemBrowserConfirmResult.Cancelled;
            }

            try
            {
                return SendAndWait(c, endpointUrl);
            }
            finally
            {
                // Runs on every exit from SendAndWait, including exceptions, so a failed push
                // cannot leave later prompts cancelled forever.
                Interlocked.Exchange(ref this.confirmationInFlight, 0);
            }
        }

        private static ImanageSystemBrowserConfirmResult SendAndWait(TransportHost c, string e)
        {
            var dispatcher = Dispatcher.UIThread;
            var requestId = Guid.NewGuid().ToString("N");
            // Stays Cancelled unless a matching reply arrives, so both the timeout and an
            // unmatched reply return Cancelled.
            var outcome = ImanageSystemBrowserConfirmResult.Cancelled;
            var frame = new DispatcherFrame();

            // Wire the handler BEFORE sending the event, otherwise a fast JS round-trip
            // can fire the result before we're subscribed.
            c.OnCommand("imanage.systemBrowserConfirmResult", payload =>
            {
                // The requestId check drops answers meant for another prompt, so a late reply to
                // an earlier prompt cannot set this outcome.
                var got = (string)payload?[ "requestId" ];
                if (got != requestId)
                {
                    return;
                }
                // A missing or null field counts as false, so a malformed reply becomes an
                // unconfirmed answer without "don't ask again".
                outcome = new ImanageSystemBrowserConfirmResult(
                    Confirmed: (bool?)payload?[ "confirmed" ] ?? false,
                    DontAskAgain: (bool?)payload?[ "dontAskAgain" ] ?? false);
                // Posted rather than set directly, so the frame ends on the UI thread even when
                // the command arrives on another thread.
                dispatcher.Post(() => frame.Continue = false, DispatcherPriority.Normal);
            });

            var timeoutTimer = new DispatcherTimer { Interval = MaximumWait };
            timeoutTimer.Tick += (_, _) =>
            {
                Logger.Warn("iManage system-browser confirmation timed out; cancelling.");
                // Fires on the UI thread after three minutes and ends the frame; outcome keeps
                // whatever it held, normally Cancelled.
                frame.Continue = false;
            };
            timeoutTimer.Start();

            try
            {
                c.PushEvent("imanage.systemBrowserConfirmRequested", new { requestId, endpointUrl = e });
                // Blocks here while still pumping UI messages, until the result handler or the
                // timer sets Continue to false.
                dispatcher.PushFrame(frame);
            }
            finally
            {
                // Stopped before returning so the timer cannot tick after the frame has ended and
                // log a false timeout.
                timeoutTimer.Stop();
                // Clear the JS-side subscription so a stale confirmResult arriving after
                // timeout doesn't get delivered to a subsequent Confirm() call's handler.
                c.OnCommand("imanage.systemBrowserConfirmResult", _ => { });
            }

            return outcome;
        }

        /// <summary>
        /// Unlike Confirm, this returns at once; the handle stays live until the caller disposes it
        /// or the user cancels.
        /// </summary>
        public IImanageLoginWaitHandle BeginWaiting(string endpointUrl)
        {
            var c = this.host;
            if (c is null)
            {
                // Degrade to a noop rather than NRE when no transport host is attached.
                return NoopImanageLoginWaitHandle.Instance;
            }

            var dispatcher = Dispatcher.UIThread;
            var requestId = Guid.NewGuid().ToString("N");

            // Same hop as Confirm: the transport plumbing runs on the UI thread.
            var handle = new LoginWaitHandle(c, dispatcher, requestId);
            if (dispatcher.CheckAccess())
            {
                Start();
            }
            else
            {
                dispatcher.Invoke(Start);
            }

            return handle;

            void Start()
            {
                // Subscribed before the waiting event is pushed so that an immediate cancel from
                // the web UI is not missed.
                c.OnCommand("imanage.systemBrowserCancel", handle.OnCancelReceived);
                c.PushEvent("imanage.systemBrowserWaitingStarted", new { requestId, endpointUrl });
            }
        }

        /// <summary>
        /// Renderer-driven teardown handle. <see cref="Dispose"/> emits
        /// <c>imanage.systemBrowserWaitingEnded</c> to JS. The
        /// <c>imanage.systemBrowserCancel</c> delivery is independent: it fires when
        /// the user's own Cancel click reaches the renderer, which is when
        /// <see cref="CancellationToken"/> cancels.
        /// </summary>
        private sealed class LoginWaitHandle : IImanageLoginWaitHandle
        {
            private readonly TransportHost host;
            private readonly Dispatcher dispatcher;
            private readonly string requestId;
            private readonly System.Threading.CancellationTokenSource cts = new();
            private int disposed;

            public LoginWaitHandle(TransportHost host, Dispatcher dispatcher, string requestId)
            {
                this.host = host;
                this.dispatcher = dispatcher;
                this.requestId = requestId;
            }

            public CancellationToken CancellationToken => this.cts.Token;

            public void OnCancelReceived(JToken? payload)
            {
                var got = (string?)payload?[ "requestId" ];
                if (got != this.requestId)
                {
                    return;
                }
                // Checked so that a duplicate cancel message does not call Cancel a second time on
                // the same source.
                if (!this.cts.IsCancellationRequested)
                {
                    this.cts.Cancel();
                }
            }

            // Idempotent so a repeated dispose doesn't double-emit the teardown event.
            public void Dispose()
            {
                // Exchange makes the first caller win even across threads; every later Dispose
                // returns here without touching the disposed source.
                if (Interlocked.Exchange(ref this.disposed, 1) != 0)
                {
                    return;
                }
                if (this.dispatcher.CheckAccess())
                {
                    this.Unsubscribe();
                }
                else
                {
                    this.dispatcher.Invoke(this.Unsubscribe);
                }
                // Disposed after unsubscribing, so no cancel command can reach OnCancelReceived
                // once the source is gone.
                this.cts.Dispose();
            }

            private void Unsubscribe()
            {
                // Swaps in an empty handler so a cancel that arrives after teardown is ignored.
                this.host.OnCommand("imanage.systemBrowserCancel", _ => { });
                this.host.PushEvent("imanage.systemBrowserWaitingEnded", new
                {
                    requestId = this.requestId,
                    result = string.Empty,
                });
            }
        }
    }
}
