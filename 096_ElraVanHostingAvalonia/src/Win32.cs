using System.Runtime.InteropServices;

namespace ElraVan.Hosting.Avalonia;

/// <summary>
/// The user32/gdi32 calls and constants <see cref="WpfHwndHost"/> uses to park, re-parent, focus
/// and paint behind its island window.
/// </summary>
internal static class Win32
{
    public const uint GaParent = 1;
    public const uint GaRoot = 2;

    public static readonly nint HwndBottom = 1;

    public const uint SwpNoSize = 0x0001;
    public const uint SwpNoMove = 0x0002;
    public const uint SwpNoActivate = 0x0010;

    public const uint RdwInvalidate = 0x0001;
    public const uint RdwUpdateNow = 0x0100;

    public const int SwShownoactivate = 4;

    public const int GclpHbrbackground = -10;

    public const int WmEraseBkgnd = 0x0014;

    [StructLayout(LayoutKind.Sequential)]
    public struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>A GDI COLORREF: 0x00BBGGRR.</summary>
    public static uint ColorRef(byte r, byte g, byte b) => r | ((uint)g << 8) | ((uint)b << 16);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern nint SetParent(nint child, nint newParent);

    /// <summary>
    /// Re-parents <paramref name="child"/>. SetParent returns the old parent, which is zero both on
    /// failure and for a top-level window, so the last error tells the two apart.
    /// </summary>
    public static bool TrySetParent(nint child, nint newParent, out int error)
    {
        Marshal.SetLastPInvokeError(0);
        nint previous = SetParent(child, newParent);
        error = previous == nint.Zero ? Marshal.GetLastPInvokeError() : 0;
        return error == 0;
    }

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool IsWindowVisible(nint hwnd);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool RedrawWindow(nint hwnd, nint updateRect, nint updateRegion, uint flags);

    [DllImport("user32.dll")]
    public static extern nint GetAncestor(nint hwnd, uint flags);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetWindowPos(nint hwnd, nint insertAfter, int x, int y, int cx, int cy, uint flags);

    [DllImport("user32.dll")]
    public static extern nint SetFocus(nint hwnd);

    [DllImport("user32.dll")]
    public static extern nint GetFocus();

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool IsChild(nint parent, nint hwnd);

    /// <summary>
    /// When keyboard focus is on <paramref name="hwnd"/> or inside it, hands focus to its root
    /// window and returns true; otherwise leaves focus alone.
    /// </summary>
    public static bool FocusRootIfFocusedWithin(nint hwnd)
    {
        nint focused = GetFocus();
        if (hwnd == nint.Zero || focused == nint.Zero || (focused != hwnd && !IsChild(hwnd, focused)))
        {
            return false;
        }

        nint root = GetAncestor(hwnd, GaRoot);
        if (root == nint.Zero || root == hwnd)
        {
            return false;
        }

        SetFocus(root);
        return true;
    }

    [DllImport("gdi32.dll")]
    public static extern nint CreateSolidBrush(uint color);

    [DllImport("gdi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool DeleteObject(nint gdiObject);

    [DllImport("user32.dll", EntryPoint = "SetClassLongPtrW")]
    public static extern nint SetClassLongPtr(nint hwnd, int index, nint value);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetClientRect(nint hwnd, out Rect rect);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool FillRect(nint hdc, ref Rect rect, nint brush);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool ShowWindow(nint hwnd, int command);
}
