// Stand-in for Xilium.CefGlue (the CEF package is not served): the Win32 window style flags
// CefWindowInfo carries (values as in WinUser.h).
namespace Xilium.CefGlue.Platform.Windows;

[Flags]
public enum WindowStyle : uint
{
    WS_OVERLAPPEDWINDOW = 0x00CF0000,
    WS_CLIPSIBLINGS = 0x04000000,
    WS_CLIPCHILDREN = 0x02000000,
    WS_VISIBLE = 0x10000000,
}

[Flags]
public enum WindowStyleEx : uint
{
    WS_EX_NOACTIVATE = 0x08000000,
}
