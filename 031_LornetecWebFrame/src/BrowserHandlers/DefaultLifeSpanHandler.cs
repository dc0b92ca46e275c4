/*
 * Blocks every popup window by cancelling it in OnBeforePopup, and leaves browser creation and
 * closing to CEF's default behaviour.
 */
using CefSharp;

namespace Lornetec.WebFrame.BrowserHandlers;

/// <summary>
/// Simple life span handler that blocks popup windows.
/// </summary>
public class DefaultLifeSpanHandler : ILifeSpanHandler
{
    public bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {
        // Returning false lets the normal close sequence proceed.
        return false;
    }

    public void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {

    }

    public void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {

    }

    public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
    {
        //Disable popups
        newBrowser = null;
        // Returning true cancels the popup, so newBrowser stays null and the target URL is never
        // opened.
        return true;
    }
}
