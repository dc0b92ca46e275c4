using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Lornetec.FileManager.Avalonia;
using Lornetec.Identity;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Dms
{
    /// <summary>
    /// Installs an Avalonia-backed <see cref="IdentityParentWindow.Resolver"/>
    /// on the shared Lornetec.Identity static, supplying the native handle of the
    /// window the SharePoint sign-in window should be placed over.
    /// </summary>
    internal static class AvaloniaSharePointParentWindow
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AvaloniaSharePointParentWindow));

        public static void Install()
        {
            // This replaces any resolver installed earlier; the last call to Install wins.
            IdentityParentWindow.Resolver = ResolveParentHandle;
        }

        private static IntPtr ResolveParentHandle()
        {
            try
            {
                // Window state is read on the UI thread. Invoke blocks the calling thread until it
                // finishes, so calling this from a thread the UI thread is waiting on would
                // deadlock.
                return Dispatcher.UIThread.Invoke<IntPtr>(() =>
                {
                    if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
                    {
                        return IntPtr.Zero;
                    }

                    // Prefer an open, visible FileManagerWindow; otherwise fall back to the
                    // main window when it is visible.
                    Window? fm = lifetime.Windows.LastOrDefault(w => w is FileManagerWindow && w.IsVisible);
                    Window? main = lifetime.MainWindow;
                    Window? parent = main is { IsVisible: true } ? main : null;

                    // IntPtr.Zero means no parent. It is also returned when there is no desktop
                    // lifetime or when resolving the handle throws.
                    return TryGetWindowHandle(fm) ?? TryGetWindowHandle(parent) ?? IntPtr.Zero;
                });
            }
            catch (Exception ex)
            {
                // Only the message is logged. The exception is swallowed so that sign-in can go
                // ahead without a parent.
                Logger.Warn("Avalonia parent-window resolve threw: " + ex.Message);
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Null when there is no window or no platform handle, which lets the caller fall through
        /// the ?? chain.
        /// </summary>
        private static IntPtr? TryGetWindowHandle(Window? window)
            => window?.TryGetPlatformHandle() is { } handle ? handle.Handle : null;
    }
}
