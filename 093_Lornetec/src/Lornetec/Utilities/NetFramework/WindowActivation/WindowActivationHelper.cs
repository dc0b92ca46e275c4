using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Lornetec.Utilities.NetFramework.Extensions;

namespace Lornetec.Utilities.NetFramework.WindowActivation
{
    /// <summary>
    /// Brings windows opened by other code (a DMS file dialog, a document opened through the shell)
    /// to the front once they appear, since Windows may open them behind the current window.
    /// </summary>
    public static class WindowActivationHelper
    {
        private const uint FLASHW_ALL = 0x3;
        private const uint FLASHW_TIMERNOFG = 0xC;

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        private delegate bool EnumWindowsProc(IntPtr window, IntPtr parameter);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr parameter);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindowVisible(IntPtr window);

        [DllImport("user32.dll")]
        private static extern int GetWindowTextLength(IntPtr window);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FLASHWINFO info);

        /// <summary>
        /// Waits <paramref name="initialDelayMs"/>, then looks for the dialog (window class and exact
        /// title) up to <paramref name="maxAttempts"/> times, <paramref name="retryDelayMs"/> apart,
        /// and brings the first one found to the front. Completes quietly when it never appears.
        /// </summary>
        public static async Task ActivateDialogAsync(string className, string windowTitle, int initialDelayMs, int maxAttempts, int retryDelayMs)
        {
            await Task.Delay(initialDelayMs).ConfigureAwait(false);

            for (int attempt = 0; attempt < maxAttempts; attempt++)
            {
                IntPtr dialog = FindWindow(className, windowTitle);
                if (dialog != IntPtr.Zero)
                {
                    dialog.BringWindowHandleToFront();
                    return;
                }

                await Task.Delay(retryDelayMs).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Watches for a visible, titled top-level window that was not there when the call began,
        /// checking every <paramref name="pollIntervalMs"/> for at most <paramref name="timeoutMs"/>.
        /// true when the new window got the foreground; when Windows refuses it the window's taskbar
        /// button is flashed instead and the result is false, as it is when no window appears.
        /// </summary>
        public static async Task<bool> TryActivateNewlyOpenedWindowAsync(int pollIntervalMs, int timeoutMs)
        {
            var existing = new HashSet<IntPtr>(VisibleTitledWindows());
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);

            while (DateTime.UtcNow < deadline)
            {
                await Task.Delay(pollIntervalMs).ConfigureAwait(false);

                foreach (IntPtr window in VisibleTitledWindows())
                {
                    if (existing.Contains(window))
                    {
                        continue;
                    }

                    if (window.BringWindowHandleToFront() || GetForegroundWindow() == window)
                    {
                        return true;
                    }

                    Flash(window);
                    return false;
                }
            }

            return false;
        }

        private static List<IntPtr> VisibleTitledWindows()
        {
            var windows = new List<IntPtr>();
            EnumWindows((window, _) =>
            {
                if (IsWindowVisible(window) && GetWindowTextLength(window) > 0)
                {
                    windows.Add(window);
                }

                return true;
            }, IntPtr.Zero);
            return windows;
        }

        /// <summary>
        /// Flashes the window until it comes to the foreground.
        /// </summary>
        private static void Flash(IntPtr window)
        {
            var info = new FLASHWINFO
            {
                cbSize = (uint)Marshal.SizeOf<FLASHWINFO>(),
                hwnd = window,
                dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG,
                uCount = uint.MaxValue,
                dwTimeout = 0
            };
            FlashWindowEx(ref info);
        }
    }
}
