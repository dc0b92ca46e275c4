/*
 * Supplies CEF window settings for a browser that stays hidden and never takes focus.
 */
using System;

using Xilium.CefGlue;
using Xilium.CefGlue.Platform.Windows;

namespace Lornetec.Sweeper.UI.Shell.Windows.Browser;

internal sealed class WindowsHiddenBrowserWindow : Lornetec.Sweeper.UI.Shell.Dms.Browser.IHiddenBrowserWindow
{
    public CefWindowInfo Create()
    {
        var info = CefWindowInfo.Create();
        info.SetAsPopup(IntPtr.Zero, string.Empty);
        // Clearing WS_VISIBLE after SetAsPopup keeps the popup off screen.
        info.Style &= ~WindowStyle.WS_VISIBLE;
        info.StyleEx |= WindowStyleEx.WS_EX_NOACTIVATE;
        return info;
    }
}
