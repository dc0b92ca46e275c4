/*
 * Turns off the Chromium right-click menu by emptying the menu model before it is shown, and
 * leaves command handling and menu display to CEF's defaults.
 */
using CefSharp;

namespace Lornetec.WebFrame.BrowserHandlers;

/// <summary>
/// Simple context menu handler that suppresses the default Chromium context menu.
/// </summary>
public class DefaultContextMenuHandler : IContextMenuHandler
{
    public void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
    {
        // Emptying the model is what suppresses the menu: with no items left, CEF has nothing to
        // display.
        model.Clear();
    }

    public bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
    {
        return false;
    }

    public void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
    {
    }

    public bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
    {
        return false;
    }
}
