using System;
using System.Runtime.InteropServices;

namespace Lornetec.Utilities.NetFramework.Extensions
{
    /// <summary>
    /// Brings windows to the foreground. Windows refuses SetForegroundWindow to a process that is
    /// not in front, so the window is made topmost and back first, which raises it in the z-order
    /// in any case.
    /// </summary>
    public static partial class WpfExtensions
    {
        private const int SW_RESTORE = 9;
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_SHOWWINDOW = 0x0040;

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr window);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ShowWindow(IntPtr window, int command);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsIconic(IntPtr window);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowPos(IntPtr window, IntPtr insertAfter, int x, int y, int width, int height, uint flags);

        /// <summary>
        /// Restores the window when minimized, raises it and asks for the foreground; returns
        /// whether the window got the foreground.
        /// </summary>
        public static bool BringWindowHandleToFront(this IntPtr window)
        {
            if (window == IntPtr.Zero)
            {
                return false;
            }

            if (IsIconic(window))
            {
                ShowWindow(window, SW_RESTORE);
            }

            SetWindowPos(window, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW);
            SetWindowPos(window, HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_SHOWWINDOW);
            return SetForegroundWindow(window);
        }
    }
}
