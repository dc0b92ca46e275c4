using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace Lornetec.Utilities.NetFramework.Windows
{
    /// <summary>
    /// Reads native window facts (screen rectangle, DPI) by handle, and describes windows for logs.
    /// </summary>
    public static class Win32Windows
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr window, out RECT rect);

        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr window);

        [DllImport("user32.dll")]
        private static extern IntPtr GetThreadDpiAwarenessContext();

        [DllImport("user32.dll")]
        private static extern int GetAwarenessFromDpiAwarenessContext(IntPtr context);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr window, StringBuilder className, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr window, StringBuilder text, int maxCount);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindow(IntPtr window);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindowVisible(IntPtr window);

        /// <summary>
        /// The window's rectangle in physical screen pixels; false (and an empty rectangle) when the
        /// handle is not a window or the call fails.
        /// </summary>
        public static bool TryGetWindowRect(IntPtr window, out Rectangle rect)
        {
            rect = Rectangle.Empty;
            if (window == IntPtr.Zero || !GetWindowRect(window, out RECT native))
            {
                return false;
            }

            rect = Rectangle.FromLTRB(native.Left, native.Top, native.Right, native.Bottom);
            return true;
        }

        /// <summary>
        /// The DPI the window is shown at, 96 being 100 %; 0 when the handle is not valid.
        /// </summary>
        public static uint DpiForWindow(IntPtr window) => window == IntPtr.Zero ? 0u : GetDpiForWindow(window);

        /// <summary>
        /// The calling thread's DPI awareness, by name, for logs.
        /// </summary>
        public static string DescribeDpiAwareness()
        {
            int awareness = GetAwarenessFromDpiAwarenessContext(GetThreadDpiAwarenessContext());
            return awareness switch
            {
                0 => "Unaware",
                1 => "SystemAware",
                2 => "PerMonitorAware",
                _ => "Invalid(" + awareness + ")"
            };
        }

        /// <summary>
        /// Handle, class, title, visibility and DPI of a window in one line, for logs.
        /// </summary>
        public static string DescribeWindow(IntPtr window)
        {
            if (window == IntPtr.Zero)
            {
                return "0x0";
            }

            string handle = "0x" + window.ToInt64().ToString("X");
            if (!IsWindow(window))
            {
                return handle + "(gone)";
            }

            var className = new StringBuilder(256);
            GetClassName(window, className, className.Capacity);
            var title = new StringBuilder(256);
            GetWindowText(window, title, title.Capacity);
            return $"{handle}(class={className}, title=\"{title}\", visible={IsWindowVisible(window)}, dpi={DpiForWindow(window)})";
        }
    }
}
