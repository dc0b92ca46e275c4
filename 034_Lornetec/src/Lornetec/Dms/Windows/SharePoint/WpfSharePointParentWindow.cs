/*
 * Supplies the WPF main window's native handle as owner for identity sign-in dialogs: Install
 * assigns ResolveHandle to IdentityParentWindow.Resolver, and each call reads the handle on the UI
 * thread, directly or through the dispatcher, waiting at most two seconds.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

using Lornetec.Dms.Imanage;
using Lornetec.Identity;
using log4net;

namespace Lornetec.Dms.Windows.SharePoint
{
    public static class WpfSharePointParentWindow
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(WpfSharePointParentWindow));

        // Upper bound on waiting for the UI thread to return the main window handle.
        private static readonly TimeSpan HandleWaitTimeout = TimeSpan.FromSeconds(2);

        public static void Install()
        {
            // Assignment replaces any resolver set earlier, so the last Install call takes effect.
            IdentityParentWindow.Resolver = ResolveHandle;
        }

        private static IntPtr ResolveHandle()
        {
            var app = Application.Current;
            // Without a running WPF application there is no dispatcher or main window, so the
            // dialog stays unowned.
            if (app == null)
            {
                return IntPtr.Zero;
            }

            return ParentWindowResolve.BoundedResolve(
                // Runs on the WPF main window's thread — the window handle is UI-thread-bound state.
                read: () =>
                {
                    var mainWindow = app.MainWindow;
                    // Before a main window is assigned the handle is IntPtr.Zero, the same value
                    // used for the timeout case.
                    return mainWindow == null ? IntPtr.Zero : new WindowInteropHelper(mainWindow).Handle;
                },
                hop: read => app.Dispatcher.InvokeAsync(read).Task,
                isOnUiThread: () => Application.Current != null && Application.Current.Dispatcher.CheckAccess(),
                timeout: HandleWaitTimeout,
                warn: message => log.Warn(message),
                timeoutSubject: "Parent-window resolution");
        }
    }
}
