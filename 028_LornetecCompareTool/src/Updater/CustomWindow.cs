/*
 * Provides a window base that, once loaded, clears the system-menu style bit on its native window,
 * which removes the title bar's system menu and caption buttons.
 */
using Lornetec.CompareTool.CompareSelector;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Lornetec.CompareTool.Updater
{
    public class CustomWindow : LornetecWindowBase
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        public CustomWindow()
        {
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var hWnd = new WindowInteropHelper(this).Handle;
            // Reads the current style and clears only WS_SYSMENU, keeping the other bits; this
            // runs on Loaded because the native handle exists by then.
            SetWindowLong(hWnd, GWL_STYLE, GetWindowLong(hWnd, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}
