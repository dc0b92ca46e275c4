using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Lornetec.WebFrame;

namespace Lornetec.WebFrame.PreWarm
{
    /// <summary>
    /// An inert, fully-spawned <see cref="WebFrameHost"/> waiting to be claimed by
    /// the launch path. Obtained via <see cref="WebFramePreWarmer.Begin"/> or the
    /// framework's <c>IPreWarmable.BeginPreWarm</c> dispatch.
    ///
    /// <para>
    /// Subscribes to <see cref="WebFrameHost.AppReady"/> at construction.
    /// <see cref="IsReady"/> is set true when AppReady fires.
    /// <see cref="WhenReadyAsync(TimeSpan, CancellationToken)"/> awaits readiness or
    /// failure with a timeout.
    /// </para>
    ///
    /// <para>
    /// The hosted form is parented in an offscreen hosting window owned by this
    /// instance and kept there until <see cref="TryClaim"/> releases it. Dispose
    /// destroys both the hosting window and its unclaimed host.
    /// </para>
    /// </summary>
    public sealed class PreWarmedHostToken : IDisposable
    {
        // ---- Logging ---------------------------------------------------
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // ---- Members ---------------------------------------------------
        private readonly PreWarmHostingWindow _hostingWindow;

        /// <summary>
        /// RunContinuationsAsynchronously keeps WhenReadyAsync continuations off the thread raising
        /// AppReady or ErrorOccurred, so a waiter cannot run inline inside the host's event
        /// dispatch.
        /// </summary>
        private readonly TaskCompletionSource<bool> _readyTcs = new TaskCompletionSource<bool>(
            TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Started by Begin before the host is built, so ReadyLatencyMs covers host construction,
        /// adoption and page load, not just the wait after the token exists.
        /// </summary>
        private readonly Stopwatch _readyTimer;

        /// <summary>
        /// 0 or 1, flipped only through Interlocked so exactly one TryClaim caller wins.
        /// </summary>
        private int _claimed;
        /// <summary>
        /// 0 or 1; set by Interlocked.Exchange so a second Dispose is a no-op.
        /// </summary>
        private int _disposed;

        private Exception _failure;
        private readonly WebFrameHost _host;
        private readonly string _appName;

        // ---- Properties ------------------------------------------------

        /// <summary>The wrapped <see cref="WebFrameHost"/>. Owned by the claimer after TryClaim.</summary>
        public WebFrameHost Host => _host;

        /// <summary>App name used to construct the host.</summary>
        public string AppName => _appName;

        /// <summary>True once <see cref="WebFrameHost.AppReady"/> has fired.</summary>
        public bool IsReady { get; private set; }

        /// <summary>True if the host reported a pre-ready error or the begin path failed.</summary>
        public bool HasFailed => _failure != null;

        /// <summary>The exception captured by pre-ready failure, or null.</summary>
        public Exception FailureReason => _failure;

        /// <summary>True after <see cref="TryClaim"/> has been called once.</summary>
        public bool IsClaimed => Volatile.Read(ref _claimed) != 0;

        /// <summary>True after <see cref="Dispose"/> has been called.</summary>
        public bool IsDisposed => Volatile.Read(ref _disposed) != 0;

        /// <summary>Milliseconds from Begin() to AppReady, or null if not yet ready.</summary>
        public double? ReadyLatencyMs { get; private set; }

        internal PreWarmedHostToken(string appName, WebFrameHost host, PreWarmHostingWindow hostingWindow, Stopwatch readyTimer)
        {
            _appName = appName;
            _host = host;
            _hostingWindow = hostingWindow;
            _readyTimer = readyTimer;

            // Subscribed in the constructor, so an AppReady raised before the token exists is
            // never observed and the token stays not ready until the host raises it again.
            host.AppReady += OnAppReady;
            host.ErrorOccurred += OnHostError;
        }

        private void OnAppReady(object sender, EventArgs e)
        {
            // A late AppReady after Dispose must not restart logging or complete a task already
            // cancelled.
            if (IsDisposed) return;
            _readyTimer.Stop();
            this.ReadyLatencyMs = _readyTimer.Elapsed.TotalMilliseconds;
            this.IsReady = true;
            log.Info($"[PreWarm] {this.AppName} ready in {this.ReadyLatencyMs:F0} ms");
            _readyTcs.TrySetResult(true);
        }

        private void OnHostError(object sender, WebFrameErrorEventArgs e)
        {
            // Pre-ready errors fault the readiness task; post-ready errors are the
            // host's problem (claimer will see them via their own subscription).
            if (this.IsReady) return;
            // Only the first pre-ready error reaches waiters because TrySetException ignores later
            // ones, although _failure is overwritten by each.
            _failure = new InvalidOperationException($"Pre-warm error from {e.Source}: {e.Message}");
            log.Warn($"[PreWarm] {this.AppName} reported error before ready: {e.Message}");
            _readyTcs.TrySetException(_failure);
        }

        /// <summary>
        /// Unlike OnHostError, keeps the first recorded failure instead of overwriting it.
        /// </summary>
        internal void MarkFailed(Exception e)
        {
            if (this.IsReady) return;
            if (_failure == null) _failure = e;
            _readyTcs.TrySetException(e);
        }

        /// <summary>
        /// Awaits readiness up to the supplied timeout. Returns true if the host became
        /// ready in time; false on timeout, cancellation, or terminal failure (see
        /// <see cref="FailureReason"/> after a false return).
        /// </summary>
        public async Task<bool> WhenReadyAsync(TimeSpan timeout, CancellationToken cancellationToken = default)
        {
            // Fast paths skip creating a linked token source when the outcome is already known.
            if (this.IsReady) return true;
            if (this.HasFailed) return false;
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                // The timeout is applied to the linked source, so either the caller's token or the
                // timeout ends the wait with OperationCanceledException.
                linked.CancelAfter(timeout);
                try
                {
                    await _readyTcs.Task.WaitAsync(linked.Token).ConfigureAwait(false);
                    // Rechecks IsReady rather than returning true because the task result alone is
                    // always true.
                    return this.IsReady;
                }
                catch (OperationCanceledException)
                {
                    // Also reached after Dispose, which cancels the readiness task.
                    return false;
                }
                catch (InvalidOperationException)
                {
                    // Faulted — FailureReason carries the cause; caller falls back.
                    return false;
                }
            }
        }

        /// <summary>
        /// Atomically marks this token as claimed and releases the pre-hosted form so
        /// the claimer can re-parent it into its Form. Returns true if this caller
        /// won the race; false if the token was already claimed.
        /// </summary>
        public bool TryClaim()
        {
            // Claim is marked before release, so a failed release still leaves the token claimed
            // and no second caller can retry it.
            if (Interlocked.CompareExchange(ref _claimed, 1, 0) != 0) return false;
            try
            {
                // Detach the form before disposing the hosting window; disposing a Form disposes
                // its child controls, which would destroy the CEF chain.
                if (this.Host.Form is ApplicationBrowserForm f) _hostingWindow.Release(f);
                _hostingWindow.Dispose();
                return true;
            }
            catch (Exception e)
            {
                log.Error($"[PreWarm] Failed to release {this.AppName} hosting window during claim", e);
                // On failure the host is disposed here because IsClaimed is already true and
                // Dispose will no longer dispose it.
                try { this.Host.Dispose(); } catch { }
                return false;
            }
        }

        /// <summary>
        /// Idempotent. Destroys this token's hosting window and the wrapped host if
        /// unclaimed; if already claimed, only releases pre-ready event subscriptions
        /// and any pending wait. After claim, host ownership passes to the claimer.
        /// </summary>
        public void Dispose()
        {
            // Exchange returns the old value, so only the first caller proceeds past this line.
            if (Interlocked.Exchange(ref _disposed, 1) != 0) return;

            this.Host.AppReady -= OnAppReady;
            this.Host.ErrorOccurred -= OnHostError;
            // Wakes any WhenReadyAsync waiter, which then returns false.
            _readyTcs.TrySetCanceled();

            try { _hostingWindow.Dispose(); }
            catch (Exception e) { log.Warn($"[PreWarm] Error disposing hosting window for {this.AppName}: {e.Message}"); }

            // After a successful claim the host belongs to the claimer and must not be disposed
            // here.
            if (!this.IsClaimed)
            {
                try { this.Host.Dispose(); }
                catch (Exception e) { log.Warn($"[PreWarm] Error disposing unclaimed host for {this.AppName}: {e.Message}"); }
            }
        }
    }
}
