using Xilium.CefGlue;

namespace Lornetec.WebFrame.Avalonia.BrowserHandlers;

/// <summary>
/// A browser life-span handler that does not allow Chromium to create new browser windows.
/// </summary>
public class DefaultLifeSpanHandler : CefLifeSpanHandler
{
    protected override bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName, CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess)
    {
        // Returning true cancels every popup, so window.open and target=_blank links open nothing.
        return true;
    }
}
