using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;

namespace Lornetec.Utilities.NetFramework.WindowActivation
{
    /// <summary>
    /// Shows a WPF window in front. When this process owns the foreground window, the window is shown
    /// normally. Otherwise it is shown without activation and, per <see cref="ShowInFront(Window, Action)"/>,
    /// briefly made <see cref="Window.Topmost"/>.
    /// </summary>
    public static class WindowSurfacing
    {
        /// <summary>
        /// How long a surfaced window stays <see cref="Window.Topmost"/> unless it is closed sooner.
        /// </summary>
        private static readonly TimeSpan TopmostHold = TimeSpan.FromMilliseconds(400);

        [DllImport("User32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("User32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr window, out uint processId);

        /// <summary>
        /// Shows <paramref name="window"/> through <paramref name="show"/>. If this process is not in the
        /// foreground, the window is shown without activation and is held <see cref="Window.Topmost"/>
        /// for <see cref="TopmostHold"/> when it was not topmost already.
        /// </summary>
        public static void ShowInFront(Window window, Action show)
        {
            ShowInFront(window, show, IsAppForeground);
        }

        /// <summary>
        /// Entry point for testing, since <see cref="IsAppForeground"/> uses <see cref="GetForegroundWindow"/>
        /// and <see cref="GetWindowThreadProcessId"/>.
        /// </summary>
        /// <param name="isAppForeground">true - if the calling app is in the foreground, or false - if it is not</param>
        public static void ShowInFront(Window window, Action show, Func<bool> isAppForeground)
        {
            if (isAppForeground())
            {
                show();
                return;
            }

            // Read before Topmost is set below, so a window already topmost is never unpinned
            // afterwards.
            bool wasTopmost = window.Topmost;
            // Both properties are set before show() so the window first appears unactivated and on
            // top.
            window.ShowActivated = false;
            window.Topmost = true;

            // Only a window that was not topmost before gets its pin taken off again after TopmostHold.
            if (!wasTopmost)
            {
                PinThenRestore(window);
            }

            show();
        }

        public static bool IsAppForeground()
        {
            IntPtr foregroundWindow = GetForegroundWindow();
            // No foreground window counts as not in front, taking the unactivated path.
            if (foregroundWindow == IntPtr.Zero) return false;

            uint foregroundProcessId;
            uint _ = GetWindowThreadProcessId(foregroundWindow, out foregroundProcessId);
            // The cast compares the unsigned Win32 id with the int from Environment.ProcessId; the
            // return value of the call is ignored.
            return (int)foregroundProcessId == Environment.ProcessId;
        }

        /// <summary>
        /// Keeps <paramref name="window"/> <see cref="Window.Topmost"/> until <see cref="TopmostHold"/> runs out,
        /// then takes the pin off, unless the window has been closed in the meantime.
        /// </summary>
        private static void PinThenRestore(Window window)
        {
            bool raisedByActivation = false;
            // Despite its name, this flag records that the window was closed; Tick then leaves
            // Topmost alone on a closed window.
            window.Closed += (sender, eventArgs) => raisedByActivation = true;

            // The timer runs on the window's own dispatcher, so Tick fires on the UI thread and
            // may set Topmost directly.
            var timer = new DispatcherTimer(DispatcherPriority.Normal, window.Dispatcher) {Interval = TopmostHold};
            timer.Tick += (sender, eventArgs) =>
            {
                // Stopping first makes the timer one-shot: the pin is taken off once, not every
                // TopmostHold.
                timer.Stop();
                if (!raisedByActivation)
                {
                    window.Topmost = false;
                }
            };
            timer.Start();
        }
    }
}
