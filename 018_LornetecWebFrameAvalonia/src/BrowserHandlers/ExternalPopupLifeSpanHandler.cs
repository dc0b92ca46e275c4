/*
 * Lets the embedding app take over popups: each popup request passes its target URL to the
 * supplied delegate and returns true, which cancels Chromium's own popup window.
 */
using System;
using Xilium.CefGlue;
using Xilium.CefGlue.Common.Handlers;

namespace Lornetec.WebFrame.Avalonia.BrowserHandlers;

/// <summary>
/// Hands every popup request's URL to a delegate and cancels Chromium's own
/// window creation.
/// </summary>
public sealed class ExternalPopupLifeSpanHandler : LifeSpanHandler
{
    private readonly Action<string> _openExternally;

    public ExternalPopupLifeSpanHandler(Action<string> openExternally)
    {
        _openExternally = openExternally;
    }

    protected override bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName,
        CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures,
        CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings,
        ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess)
    {
        // The delegate runs before the cancellation is returned; an exception it throws is not
        // caught here.
        _openExternally(targetUrl);
        return true;
    }
}
