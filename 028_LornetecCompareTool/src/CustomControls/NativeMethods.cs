#pragma warning disable S2301
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Lornetec.CompareTool.CustomControls;

/// <summary>
/// The suppression keeps these declarations in this class instead of a separate native-methods
/// class.
/// </summary>
[SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeClass")]
internal static class NativeMethods
{
    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    internal static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);


    [DllImport("user32.dll")]
    internal static extern int TrackPopupMenuEx(IntPtr hmenu, uint fuFlags, int x, int y, IntPtr hwnd, IntPtr lptpm);

    [DllImport("user32.dll")]
    internal static extern IntPtr PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    internal static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
}
#pragma warning restore S2301
