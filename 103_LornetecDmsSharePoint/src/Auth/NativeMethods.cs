/*
 * Declares P/Invoke bindings to user32 functions that return the foreground or desktop window
 * handle and the thread and process that own a window.
 */
using System;
using System.Runtime.InteropServices;

namespace Lornetec.Dms.SharePoint.Auth
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll", SetLastError = false)]
        internal static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = false)]
        internal static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Returns the owning thread id and writes the process id to the out parameter;
        /// SetLastError lets Marshal.GetLastWin32Error explain a zero return.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
    }
}
