/*
 * Stops every popup the page tries to open by cancelling it in CEF's before-popup callback.
 */
using Xilium.CefGlue;

namespace Lornetec.WebFrame.Avalonia.BrowserHandlers
{
    /// <summary>
    /// Blocks popup creation (e.g. <c>target="_blank"</c> links).
    /// </summary>
    public class DefaultLifeSpanHandler : CefLifeSpanHandler
    {
        protected override bool OnBeforePopup(CefBrowser browser, CefFrame frame,
            string targetUrl, string targetFrameName, CefWindowOpenDisposition targetDisposition, bool userGesture,
            CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client,
            CefBrowserSettings settings, ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess)
        {
            // Returning true from OnBeforePopup cancels the popup, so target="_blank" links and
            // window.open calls open no new browser window.
            return true;
        }
    }
}
