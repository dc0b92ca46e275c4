using System.Reflection;
using Xilium.CefGlue;
using Xilium.CefGlue.Common;
using Xilium.CefGlue.Common.Handlers;
using WebViewControl;

namespace Lornetec.WebFrame.Avalonia;

/// <summary>
/// Reaches the underlying browser of a <see cref="WebView"/> through reflection on its
/// non-public <c>UnderlyingBrowser</c> properties, to read the
/// <see cref="Xilium.CefGlue.CefBrowserHost"/> and install handlers.
/// </summary>
internal static class WebViewCefAccess
{
    /// <summary>
    /// Two hops: WebView.UnderlyingBrowser gives a BaseCefBrowser, whose own UnderlyingBrowser
    /// gives the CefBrowser. If either property is renamed, these are null and every method below
    /// returns null or false, just as before the browser exists. ReflectionTargetsResolve tells the
    /// two cases apart.
    /// </summary>
    private static readonly PropertyInfo? ChromiumProp = typeof(WebView)
        .GetProperty("UnderlyingBrowser", BindingFlags.NonPublic | BindingFlags.Instance);
    private static readonly PropertyInfo? CefBrowserProp = typeof(BaseCefBrowser)
        .GetProperty("UnderlyingBrowser", BindingFlags.NonPublic | BindingFlags.Instance);

    /// <summary>True if the reflection targets around <see cref="GetBrowserHost"/> still resolve.</summary>
    internal static bool ReflectionTargetsResolve =>
        ChromiumProp != null
        && typeof(BaseCefBrowser).IsAssignableFrom(ChromiumProp.PropertyType)
        && CefBrowserProp != null
        && typeof(CefBrowser).IsAssignableFrom(CefBrowserProp.PropertyType);

    public static CefBrowserHost? GetBrowserHost(WebView webView)
    {
        // Null both before the browser is created and if the reflection targets are gone.
        if (ChromiumProp?.GetValue(webView) is not BaseCefBrowser baseBrowser)
        {
            return null;
        }
        if (CefBrowserProp?.GetValue(baseBrowser) is not CefBrowser cefBrowser)
        {
            return null;
        }
        return cefBrowser.GetHost();
    }

    /// <summary>
    /// Assigns a <see cref="DialogHandler"/> to the webview's underlying browser.
    /// Returns false if the browser hasn't been constructed yet — callers should
    /// retry on a later trigger.
    /// </summary>
    public static bool TrySetDialogHandler(WebView webView, DialogHandler handler)
    {
        if (ChromiumProp?.GetValue(webView) is not BaseCefBrowser baseBrowser)
        {
            return false;
        }
        // Replaces whatever dialog handler the browser had.
        baseBrowser.DialogHandler = handler;
        return true;
    }

    /// <summary>
    /// Assigns a <see cref="DragHandler"/> to the webview's underlying browser.
    /// Returns false if the browser hasn't been constructed yet.
    /// </summary>
    public static bool TrySetDragHandler(WebView webView, DragHandler handler)
    {
        if (ChromiumProp?.GetValue(webView) is not BaseCefBrowser baseBrowser)
        {
            return false;
        }
        baseBrowser.DragHandler = handler;
        return true;
    }

    /// <summary>
    /// Assigns a <see cref="LifeSpanHandler"/> to the webview's underlying browser.
    /// Returns false if the browser hasn't been constructed yet.
    /// </summary>
    public static bool TrySetLifeSpanHandler(WebView webView, LifeSpanHandler handler)
    {
        if (ChromiumProp?.GetValue(webView) is not BaseCefBrowser baseBrowser)
        {
            return false;
        }
        baseBrowser.LifeSpanHandler = handler;
        return true;
    }
}
