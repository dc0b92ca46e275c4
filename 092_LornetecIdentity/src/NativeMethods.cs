/*
 * Declares P/Invoke signatures for three user32 functions: the foreground window, the desktop
 * window, and the thread and process owning a window.
 */
namespace Lornetec.Identity;

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Win32 entry points used around parent-window resolution.
/// </summary>
internal static class NativeMethods
{
    [DllImport("user32.dll")]
    internal static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll")]
    internal static extern IntPtr GetDesktopWindow();

    /// <summary>
    /// SetLastError lets callers read the Win32 error through Marshal.GetLastWin32Error when this
    /// returns zero.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
}
