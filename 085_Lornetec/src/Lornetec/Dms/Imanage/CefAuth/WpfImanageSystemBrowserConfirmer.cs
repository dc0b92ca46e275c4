using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Lornetec.Dms.Imanage.Auth;

namespace Lornetec.Dms.Imanage.CefAuth
{
    /// <summary>
    /// WPF implementation of <see cref="IImanageSystemBrowserConfirmer"/>: shows a confirm window
    /// that explains the iManage sign-in will happen in the system browser and offers a
    /// "don't show again" checkbox, then a modeless waiting window while the sign-in runs.
    /// Both windows are shown on the WPF dispatcher thread.
    /// </summary>
    public sealed class WpfImanageSystemBrowserConfirmer : IImanageSystemBrowserConfirmer
    {
        /// <summary>
        /// Dispatch-safe confirm for background threads. Returns the user's choice.
        /// </summary>
        public ImanageSystemBrowserConfirmResult Confirm(string endpointUrl)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            // With no WPF application there is no dispatcher to marshal to.
            if (dispatcher is null)
            {
                // No UI available; treat as cancelled rather than blocking on a prompt
                // that can never be answered.
                return ImanageSystemBrowserConfirmResult.Cancelled;
            }

            if (!dispatcher.CheckAccess())
            {
                // Invoke blocks the calling background thread until the modal dialog returns.
                return dispatcher.Invoke(() =>
                    ImanageSystemBrowserConfirmDialog.Prompt(endpointUrl));
            }

            return ImanageSystemBrowserConfirmDialog.Prompt(endpointUrl);
        }

        /// <summary>
        /// Opens a modeless waiting window and returns a handle whose
        /// <see cref="IImanageLoginWaitHandle.CancellationToken"/> fires when the user clicks
        /// Cancel (or closes the window). Dispatch-safe. A no-op handle is returned when no
        /// dispatcher is available.
        /// </summary>
        public IImanageLoginWaitHandle BeginWaiting(string endpointUrl)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            // Without a dispatcher no window can be shown, so a handle that never signals
            // cancellation is returned.
            if (dispatcher is null)
            {
                return NoopImanageLoginWaitHandle.Instance;
            }

            if (!dispatcher.CheckAccess())
            {
                // The window must be created on the dispatcher thread, since WPF windows are bound
                // to the thread that made them.
                return dispatcher.Invoke(() => DialogWaitHandle.Create(endpointUrl, dispatcher));
            }

            return DialogWaitHandle.Create(endpointUrl, dispatcher);
        }

        private sealed class DialogWaitHandle : IImanageLoginWaitHandle, IDisposable
        {
            private readonly ImanageSystemBrowserWaitDialog waitDialog;
            private readonly Dispatcher dispatcher;
            private readonly CancellationTokenSource cancellationSource;

            private DialogWaitHandle(ImanageSystemBrowserWaitDialog dialog, Dispatcher dialogDispatcher)
            {
                cancellationSource = new CancellationTokenSource();
                waitDialog = dialog;
                dispatcher = dialogDispatcher;
                // Clicking Cancel and closing the window both raise Cancelled, so this handler may
                // run twice.
                waitDialog.Cancelled += OnCancelled;
            }

            public static WpfImanageSystemBrowserConfirmer.DialogWaitHandle Create(
                string endpointUrl,
                Dispatcher dialogDispatcher)
            {
                return new WpfImanageSystemBrowserConfirmer.DialogWaitHandle(
                    ImanageSystemBrowserWaitDialog.Show(endpointUrl),
                    dialogDispatcher);
            }

            public CancellationToken CancellationToken => cancellationSource.Token;

            private void OnCancelled()
            {
                // Guards the double call from Cancel followed by the close event.
                if (!cancellationSource.IsCancellationRequested)
                {
                    cancellationSource.Cancel();
                }
            }

            public void Dispose()
            {
                // Dispose may be called from a background thread, but the window can only be
                // closed on its own dispatcher thread.
                if (dispatcher.CheckAccess())
                {
                    CloseDialog();
                }
                else
                {
                    dispatcher.Invoke(new Action(CloseDialog));
                }

                // Disposed only after the dialog has been closed and the handler detached, so a
                // late Cancelled cannot call Cancel on a disposed source.
                cancellationSource.Dispose();
            }

            private void CloseDialog()
            {
                // Detaching first keeps the programmatic close from signalling cancellation
                // through the Closed handler.
                waitDialog.Cancelled -= OnCancelled;
                try
                {
                    // Close on a window that is already closed or closing can throw
                    // InvalidOperationException, which is swallowed here.
                    waitDialog.Close();
                }
                catch
                {
                    // Window may already be closed by the user; nothing to do.
                }
            }
        }
    }
}
