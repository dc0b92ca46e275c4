/*
 * Refresh chooses one of three paths. If the form is still the host's child under the parent
 * recorded after the last reattach, and no reattach is waiting, it only resizes and redraws in
 * place. If a reattach is already waiting for the same host source, it does nothing. Otherwise it
 * cancels pending work, detaches the form and reattaches it 250 ms later. Each refresh that runs
 * also queues a second in-place refresh 750 ms later. Both timer callbacks check that their timer
 * is still the current one, so superseded timers have no effect.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;
using Form = System.Windows.Forms.Form;
using log4net;

namespace Lornetec.CompareTool.SettingsUi.Settings.Helpers
{
    /// <summary>
    /// Encapsulates the post-reparent refresh for SettingsWindow: notifies the viewmodel about
    /// the host move, detaches and reattaches the form when the host changed, and runs a
    /// deferred second nudge. Owns its own dispatcher timers and HWND tracking state.
    /// </summary>
    internal sealed class ReparentRefresher
    {
        private readonly ClippingWindowsFormsHost winFormsHost;
        private readonly ILog _log;

        /// <summary>
        /// Form parent handle recorded after the last successful reattach. It stays zero until
        /// then, so the first Refresh never takes the in-place path.
        /// </summary>
        private IntPtr _lastHostRootHwnd;
        private DispatcherTimer _pendingReparent;
        private DispatcherTimer _pendingTap2Nudge;
        /// <summary>
        /// Host source handle captured when the current reattach was scheduled, used only to
        /// coalesce repeat calls. Zero means no target.
        /// </summary>
        private IntPtr _pendingReparentHostHwnd = IntPtr.Zero;

        public ReparentRefresher(ClippingWindowsFormsHost winFormsHost, ILog log)
        {
            this.winFormsHost = winFormsHost;
            _log = log;
        }

        /// <summary>
        /// updateFormSize runs on every refresh and must not be null. window is used only for the
        /// log lines.
        /// </summary>
        public void Refresh(SettingsViewModel viewModel, Action updateFormSize, System.Windows.Window window)
        {
            var form = viewModel?.Form;
            if (form == null) return;

            WindowHandleUtils.LogHwndChain("before-refresh", _log, form, winFormsHost, window);

            // Zero when the host has no HwndSource. This handle only feeds coalescing; the
            // in-place check uses the form's parent instead.
            var newHostHwnd = (PresentationSource.FromVisual(winFormsHost) as HwndSource)?.Handle ?? IntPtr.Zero;
            var formParent = form.Parent?.Handle ?? IntPtr.Zero;

            // All four must hold for the in-place path: a real parent, the same parent as after
            // the last reattach, the form still being the host's child, and no reattach waiting.
            if (formParent != IntPtr.Zero
                && formParent == _lastHostRootHwnd
                && ReferenceEquals(winFormsHost.Child, form)
                && _pendingReparent == null)
            {
                _log.Debug("RefreshAfterReparent: same host — in-place nudge, no reparent");
                ApplyInPlaceRefresh(viewModel, updateFormSize);

                WindowHandleUtils.LogHwndChain("after-nudge", _log, form, winFormsHost, window);
                ScheduleTap2Nudge(viewModel, form, updateFormSize);
                return;
            }

            // Example: two refreshes for the same new window arrive within 250 ms. The second
            // finds the pending timer with a matching handle and returns, so only the first
            // reattach runs. A zero handle never coalesces.
            if (_pendingReparent != null && newHostHwnd != IntPtr.Zero && newHostHwnd == _pendingReparentHostHwnd)
            {
                _log.Debug("RefreshAfterReparent: reparent already in flight for this host — coalescing");
                return;
            }

            // Cancel any prior reparent in flight so the latest Window's HWND always wins.
            CancelPending();
            // Set after CancelPending, which zeroes it, so later calls compare against this
            // target.
            _pendingReparentHostHwnd = newHostHwnd;

            _log.Debug("RefreshAfterReparent: notifying CEF host moved (pre)");
            // The host is notified here before detaching, and again by ApplyInPlaceRefresh after
            // reattaching.
            viewModel?.NotifyHostMoved();

            _log.Debug("RefreshAfterReparent: detaching form from winFormsHost (will reattach in 250ms)");
            winFormsHost.Child = null;

            // Settle delay before reattach — enough for WPF's reverse reparent to clear WFH.
            var timer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(250) };
            _pendingReparent = timer;
            timer.Tick += (s, args) =>
            {
                timer.Stop();
                // A tick from a timer that has since been replaced or cleared returns without
                // touching the form.
                if (!ReferenceEquals(timer, _pendingReparent)) return;
                _pendingReparent = null;

                _log.Debug("RefreshAfterReparent: reattaching form to winFormsHost");
                if (form.Parent != null) form.Parent = null;
                winFormsHost.Child = form;
                var newRootHwnd = form.Parent?.Handle ?? IntPtr.Zero;
                // Only a non-zero parent replaces the recorded handle. If attaching gives no
                // parent, the next Refresh detaches again.
                if (newRootHwnd != IntPtr.Zero) _lastHostRootHwnd = newRootHwnd;

                ApplyInPlaceRefresh(viewModel, updateFormSize);
                WindowHandleUtils.LogHwndChain("after-refresh", _log, form, winFormsHost, window);
                _log.Debug("RefreshAfterReparent: reattach complete");
                ScheduleTap2Nudge(viewModel, form, updateFormSize);
            };
            timer.Start();
        }

        /// <summary>
        /// Stops both timers and clears the coalescing handle, but keeps the recorded parent
        /// handle. Refresh calls this before every new detach.
        /// </summary>
        public void CancelPending()
        {
            _pendingReparent?.Stop();
            _pendingReparent = null;
            _pendingTap2Nudge?.Stop();
            _pendingTap2Nudge = null;
            _pendingReparentHostHwnd = IntPtr.Zero;
        }

        private void ScheduleTap2Nudge(SettingsViewModel viewModel, Control form, Action updateFormSize)
        {
            if (!ReferenceEquals(winFormsHost.Child, form)) return;

            // Only one second refresh is kept. Rescheduling stops the previous timer, so rapid
            // refreshes push it 750 ms past the last one.
            _pendingTap2Nudge?.Stop();
            var timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(750) };
            _pendingTap2Nudge = timer;
            timer.Tick += (s, args) =>
            {
                timer.Stop();
                if (!ReferenceEquals(timer, _pendingTap2Nudge)) return;
                _pendingTap2Nudge = null;

                ApplyInPlaceRefresh(viewModel, updateFormSize);
                _log.Debug("RefreshAfterReparent: second nudge");
            };
            timer.Start();
        }

        // Resizes the form and notifies the viewmodel, without reparenting.
        private static void ApplyInPlaceRefresh(SettingsViewModel viewModel, Action updateFormSize)
        {
            // Invoked unconditionally, so a null delegate throws here.
            updateFormSize.Invoke();
            viewModel?.NotifyHostMoved();
            viewModel?.ForceRedraw();
        }
    }
}
