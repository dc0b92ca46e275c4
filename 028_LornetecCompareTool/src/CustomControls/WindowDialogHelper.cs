using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.CustomControls
{
    /// <summary>
    /// Manage the window hierarchy (to correctly set owners) for cases where 
    /// showDialog is called.
    /// </summary>
    public static class WindowDialogHelper
    {
        /// <summary>
        /// Optional native owner for Window.Owner when no WPF parent window exists.
        /// </summary>
        public static Func<nint>? ShellOwnerHwndProvider { get; set; }

        /// <summary>
        /// Returns zero when no provider is set or the provider returns zero.
        /// </summary>
        public static nint TryGetShellOwnerHwnd()
        {
            return ShellOwnerHwndProvider?.Invoke() ?? IntPtr.Zero;
        }

        /// <summary>
        /// Optional native owner for modal dialogs that have no intra-process <see cref="Window.Owner"/>.
        /// </summary>
        public static Func<nint>? ActiveShellOwnerHwndProvider { get; set; }

        public static nint TryGetActiveShellOwnerHwnd()
        {
            return ActiveShellOwnerHwndProvider?.Invoke() ?? IntPtr.Zero;
        }

        /// <summary>
        /// Win32 owner for a WPF <see cref="Window"/>: prefer a WPF window of a candidate type,
        /// then an active and loaded WPF window, then any visible WPF window, then the shell
        /// owner provider.
        /// </summary>
        public static nint ResolveDialogOwnerHwnd(params Type[] candidateParentTypes)
        {
            // A candidate-type match always wins over the active or visible window fallback.
            var wpfOwner = FindActiveWpfWindow(candidateParentTypes)
                ?? FindAnyActiveWpfWindow();

            var hwnd = wpfOwner is not null
                ? new WindowInteropHelper(wpfOwner).Handle
                : IntPtr.Zero;

            // A WPF window without a created native handle yields zero here, which also falls
            // through to the shell owner.
            return hwnd == IntPtr.Zero ? TryGetShellOwnerHwnd() : hwnd;
        }

        /// <summary>
        /// Set dialog's owner and adopt <see cref="Window.Topmost" /> from the owner when needed.
        ///
        /// Set WindowStartupLocation to CenterOwner when owner is found, CenterScreen otherwise.
        /// </summary>
        public static void SetWindowStartupLocation(Window dialogWindow, params Type[] candidateParentTypes)
        {
            var window = FindActiveWpfWindow(candidateParentTypes);

            if (window is not null)
            {
                dialogWindow.Owner = window;
                // Without this a topmost owner could hide its own modal dialog behind it.
                if (window.Topmost)
                {
                    dialogWindow.Topmost = true;
                }

                dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else if (!TrySetStartupLocationWithHwndOwner(dialogWindow))
            {
                dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        private static Window? FindActiveWpfWindow(params Type[] candidateParentTypes)
        {
            var app = Application.Current;
            if (app is null)
            {
                return null;
            }

            foreach (var type in candidateParentTypes)
            {
                // Null entries in the params array are skipped rather than thrown on.
                if (type is null)
                {
                    continue;
                }

                // Type order in candidateParentTypes sets priority; for each type the first match
                // in Application.Windows order is returned, matching the window's own type or its
                // DataContext type exactly, with no subclasses.
                foreach (Window window in app.Windows)
                {
                    if (window.DataContext?.GetType() == type ||
                        window.GetType() == type)
                    {
                        return window;
                    }
                }
            }

            return null;
        }

        private static Window? FindAnyActiveWpfWindow()
        {
            // Null when there is no current Application, which makes both lookups return null.
            var windows = Application.Current?.Windows.OfType<Window>().ToList();

            // Prefer the foreground window that has finished loading, otherwise any visible one.
            return windows?.FirstOrDefault(w => w.IsActive && w.IsLoaded)
                ?? windows?.FirstOrDefault(w => w.IsVisible);
        }

        /// <summary>
        /// Best-effort without a real WPF parent: use the shell owner native window and centre on its
        /// rect; otherwise <see cref="WindowStartupLocation.CenterScreen" />.
        /// </summary>
        private static bool TrySetStartupLocationWithHwndOwner(Window dialogWindow)
        {
            var hwndParent = TryGetShellOwnerHwnd();
            if (hwndParent == IntPtr.Zero)
            {
                return false;
            }

            // The native owner is set even when centring later falls back to CenterScreen.
            new WindowInteropHelper(dialogWindow).Owner = hwndParent;

            // Without a known dialog size or owner rect, fall back to CenterScreen.
            if (double.IsNaN(dialogWindow.Width) ||
                double.IsNaN(dialogWindow.Height) ||
                !Win32Windows.TryGetWindowRect(hwndParent, out var ownerRect))
            {
                dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                return true;
            }

            // The scale is physical pixels per DIP, where 96 DPI is 1.0; at 144 DPI it is 1.5.
            CentreOnOwner(dialogWindow, ownerRect, Win32Windows.DpiForWindow(hwndParent) / 96.0, WindowGeometryHelper.PlaceAtPhysical);
            return true;
        }

        /// <summary>
        /// Centre a modal dialog on the resolved owner window's physical rect using a per-axis scale
        /// (physical px per DIP) and place it via the supplied placement delegate. Falls back to
        /// <see cref="WindowStartupLocation.CenterScreen"/> when the scale is unavailable.
        /// </summary>
        internal static void CentreOnOwner(Window dialogWindow, Rectangle ownerRect, double scale, Action<Window, double, double> placeAtPhysical)
        {
            // A zero or negative DPI reading would produce bogus coordinates, so it falls back to
            // screen centring.
            if (scale <= 0)
            {
                dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                return;
            }

            // The same scale is passed for both axes because a single per-window DPI is used.
            var (x, y) = WindowGeometryHelper.ComputeCenteredPositionPx(
                (ownerRect.X, ownerRect.Y, ownerRect.Width, ownerRect.Height),
                dialogWindow.Width,
                dialogWindow.Height,
                scale,
                scale);

            // Manual must be set before the window is shown or WPF ignores the explicit position.
            dialogWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            placeAtPhysical(dialogWindow, x, y);
        }

        public static T? FindWindowOfType<T>()
            where T : Window
        {
            // Throws if called when there is no current Application; returns null when no window
            // of that type is open.
            return Application.Current.Windows.OfType<T>().FirstOrDefault();
        }
    }
}
