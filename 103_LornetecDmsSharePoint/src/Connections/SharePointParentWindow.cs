using System;
using System.Windows;
using System.Windows.Interop;
using log4net;

namespace Lornetec.Dms.SharePoint.Connections
{
    /// <summary>
    /// Resolves an HWND usable as an owner window. Falls back to IntPtr.Zero when there is
    /// no WPF application or main window, or when the lookup fails.
    ///
    /// The resolver is configurable so the host application can supply its own window handle.
    /// </summary>
    public static class SharePointParentWindow
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SharePointParentWindow));
        private static Func<IntPtr> _resolver;

        /// <summary>
        /// Optional resolver set by the host. Takes precedence over the built-in WPF
        /// Application.Current.MainWindow lookup.
        /// </summary>
        public static Func<IntPtr> Resolver
        {
            get => _resolver;
            set => _resolver = value;
        }

        public static IntPtr ResolveMainWindowHandle()
        {
            // A resolver set by the host replaces the WPF lookup entirely.
            var resolverFn = Resolver ?? DefaultResolver;
            return resolverFn();
        }

        private static IntPtr DefaultResolver()
        {
            try
            {
                var app = System.Windows.Application.Current;
                if (app == null) return IntPtr.Zero;
                // MainWindow and the window handle must be read on the UI thread; Invoke runs the
                // lookup there when called from any other thread.
                return app.Dispatcher.Invoke(() =>
                {
                    var mainWindow = app.MainWindow;
                    // Returns IntPtr.Zero when there is no main window.
                    return mainWindow != null ? new WindowInteropHelper(mainWindow).Handle : IntPtr.Zero;
                });
            }
            catch (Exception e)
            {
                // Any failure is logged and turned into IntPtr.Zero, so callers never get an
                // exception from this lookup.
                _log.Warn("ResolveMainWindowHandle threw: " + e.Message);
                return IntPtr.Zero;
            }
        }
    }
}
