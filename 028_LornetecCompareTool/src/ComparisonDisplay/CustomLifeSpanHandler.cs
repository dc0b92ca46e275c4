/*
 * Makes embedded browsers refuse popups: OnBeforePopup returns true, which CefSharp takes as
 * cancelling the popup, and it supplies no new browser. DoClose returns false so that closing
 * follows the default path, and the other callbacks do nothing.
 */
using CefSharp;
using CefSharp.Enums;

namespace Lornetec.CompareTool.ComparisonDisplay;

public class CustomLifeSpanHandler : ILifeSpanHandler
{
    public bool OnBeforePopup(
        IWebBrowser chromiumWebBrowser,
        IBrowser browser,
        IFrame frame,
        string targetUrl,
        string targetFrameName,
        WindowOpenDisposition targetDisposition,
        bool userGesture,
        IPopupFeatures popupFeatures,
        IWindowInfo windowInfo,
        IBrowserSettings browserSettings,
        ref bool noJavascriptAccess,
        out IWebBrowser newBrowser)
    {
        newBrowser = null;
        return true;
    }

    public void OnAfterCreated(
        IWebBrowser chromiumWebBrowser,
        IBrowser browser)
    {
    }

    public bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {
        return false;
    }

    public void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {
    }
}
