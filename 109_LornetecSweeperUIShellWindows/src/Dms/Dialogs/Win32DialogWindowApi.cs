/*
 * Wraps user32 calls that dialog code uses to read or change a window's icon, title, owner,
 * z-order, DPI and client size, through one shared instance. Most of the calls first resolve the
 * handle with GetRoot, so a handle to a child control still acts on its top-level window.
 * ResizeClient turns a wanted client size into an outer size for the window's styles and DPI. It
 * then clamps and shifts that size into the nearest monitor's work area before making one
 * SetWindowPos call.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Lornetec.Sweeper.UI.Shell.Dms.Dialogs;

namespace Lornetec.Sweeper.UI.Shell.Windows.Dms.Dialogs;

internal sealed class Win32DialogWindowApi : IDialogWindowApi
{
    public static readonly Win32DialogWindowApi Instance = new();

    /// <summary>
    /// These are z-order handles for SetWindowPos: zero places the window at the top of its band,
    /// and -1 puts it above all non-topmost windows.
    /// </summary>
    private static readonly nint HWND_TOP = 0;
    private static readonly nint HWND_TOPMOST = new(-1);

    private const uint WM_GETICON = 0x007F;
    private const uint WM_SETICON = 0x0080;
    private const int ICON_SMALL = 0;
    private const int ICON_BIG = 1;
    private const int GCLP_HICON = -14;
    private const int GCLP_HICONSM = -34;
    private const uint GA_ROOT = 2;
    private const int GWLP_HWNDPARENT = -8;
    private const int GWL_STYLE = -16;
    private const int GWL_EXSTYLE = -20;
    private const long WS_EX_TOPMOST = 0x8;
    private const uint SWP_NOSIZE = 0x0001;
    private const uint SWP_NOMOVE = 0x0002;
    private const uint SWP_NOZORDER = 0x0004;
    private const uint SWP_NOACTIVATE = 0x0010;
    private const uint MONITOR_DEFAULTTONEAREST = 2;

    private Win32DialogWindowApi() { }

    /// <summary>
    /// WM_GETICON returns the icon set on this exact window, or zero if none is set, while
    /// GetClassIcon reads the icon registered with its window class.
    /// </summary>
    public nint GetIcon(nint window, bool small) => SendMessageW(window, WM_GETICON, small ? ICON_SMALL : ICON_BIG, 0);
    public nint GetClassIcon(nint window, bool small) => GetClassLongPtrW(window, small ? GCLP_HICONSM : GCLP_HICON);
    public void SetIcon(nint window, bool small, nint icon) => SendMessageW(GetRoot(window), WM_SETICON, small ? ICON_SMALL : ICON_BIG, icon);
    public void SetText(nint window, string text) => SetWindowTextW(GetRoot(window), text);
    /// <summary>
    /// GetAncestor returns zero when it fails, for example when the handle is not a window, and the
    /// handle passed in is then used as it is.
    /// </summary>
    public nint GetRoot(nint window)
    {
        nint owner = GetAncestor(window, GA_ROOT);
        return owner == 0 ? window : owner;
    }

    public void SetOwner(nint window, nint owner) => SetWindowLongPtrW(GetRoot(window), GWLP_HWNDPARENT, owner);
    /// <summary>
    /// This reads the handle as given, not its root, unlike BringToTop.
    /// </summary>
    public bool IsTopmost(nint window) => (((long)GetWindowLongPtrW(window, GWL_EXSTYLE)) & WS_EX_TOPMOST) != 0;
    public void BringToTop(nint window, bool topmost) => SetWindowPos(
        GetRoot(window), topmost ? HWND_TOPMOST : HWND_TOP, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);

    public uint GetDpi(nint window) => GetDpiForWindow(GetRoot(window));

    public Size GetClientSize(nint window) =>
        GetClientRect(GetRoot(window), out var rc) ? new Size(rc.right - rc.left, rc.bottom - rc.top) : Size.Empty;

    public void ResizeClient(nint window, Size client)
    {
        nint root = GetRoot(window);
        // The rect starts at origin 0,0, and the adjusted rect gains a negative left and top for
        // the frame, so the width is right minus left. For example, a client of 800x600 with an 8
        // pixel frame and a 31 pixel caption gives -8,-31,808,608, which is 816x639.
        var rect = new RECT { right = client.Width, bottom = client.Height };
        // If the adjustment fails, the window is left unchanged.
        if (!AdjustWindowRectExForDpi(ref rect, GetWindowLongValue(root, GWL_STYLE), false,
            GetWindowLongValue(root, GWL_EXSTYLE), GetDpiForWindow(root)))
            return;

        int width = rect.right - rect.left;
        int height = rect.bottom - rect.top;
        int left = 0, top = 0;
        // By default only the size changes; SWP_NOMOVE is dropped below only when the window has
        // to shift to fit.
        uint flags = SWP_NOZORDER | SWP_NOMOVE | SWP_NOACTIVATE;
        var monitor = new MONITORINFO { cbSize = (uint)Marshal.SizeOf<MONITORINFO>() };

        if (GetWindowRect(root, out var rc) &&
            GetMonitorInfoW(MonitorFromWindow(root, MONITOR_DEFAULTTONEAREST), ref monitor))
        {
            var work = monitor.rcWork;
            width = Math.Min(width, work.right - work.left);
            height = Math.Min(height, work.bottom - work.top);
            // The current left edge is kept unless the right edge would then pass the work area,
            // and the left edge is never placed left of the work area. For example, a work area of
            // 0..1920, a width of 1000 and a current left of 1200 give a left of 920.
            left = Math.Max(work.left, Math.Min(rc.left, work.right - width));
            top = Math.Max(work.top, Math.Min(rc.top, work.bottom - height));
            if (left != rc.left || top != rc.top)
                flags &= ~SWP_NOMOVE;
        }

        // If the window rect or monitor info cannot be read, left and top stay 0, but SWP_NOMOVE
        // keeps the current position.
        SetWindowPos(root, 0, left, top, width, height, flags);
    }

    /// <summary>
    /// The pointer-sized style value is cut to 32 bits for AdjustWindowRectExForDpi, which takes
    /// the styles as uint.
    /// </summary>
    private static uint GetWindowLongValue(nint window, int key) => (uint)((long)GetWindowLongPtrW(window, key));

    [DllImport("user32.dll")] private static extern uint GetDpiForWindow(nint window);
    [DllImport("user32.dll")] private static extern bool GetClientRect(nint window, out RECT rect);
    [DllImport("user32.dll")] private static extern bool GetWindowRect(nint window, out RECT rect);

    [DllImport("user32.dll")]
    private static extern bool AdjustWindowRectExForDpi(ref RECT rect, uint style, bool menu, uint ex, uint dpi);

    [DllImport("user32.dll")] private static extern nint MonitorFromWindow(nint window, uint flags);
    [DllImport("user32.dll")] private static extern bool GetMonitorInfoW(nint monitor, ref MONITORINFO info);

    [DllImport("user32.dll")]
    private static extern nint SetWindowLongPtrW(nint window, int key, nint value);

    [DllImport("user32.dll")] private static extern nint GetWindowLongPtrW(nint window, int key);

    [DllImport("user32.dll")] private static extern bool SetWindowPos(nint window, nint order, int left, int top, int width, int height, uint flags);

    [DllImport("user32.dll")] private static extern nint SendMessageW(nint window, uint message, nint wparam, nint lparam);
    [DllImport("user32.dll")] private static extern nint GetClassLongPtrW(nint window, int key);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool SetWindowTextW(nint window, string? text);

    [DllImport("user32.dll")] private static extern nint GetAncestor(nint window, uint flags);

    [StructLayout(LayoutKind.Sequential)] private struct RECT { public int left, top, right, bottom; }
    [StructLayout(LayoutKind.Sequential)] private struct MONITORINFO { public uint cbSize; public RECT rcMonitor, rcWork; public uint flags; }
}
