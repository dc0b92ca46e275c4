using Xilium.CefGlue.Common.Handlers;
using WebViewControl;

namespace Lornetec.WebFrame.Avalonia;

/// <summary>
/// Public hook for callers that need to install a <see cref="LifeSpanHandler"/>
/// on a <see cref="WebView"/> directly rather than through
/// <see cref="AvaloniaWebFrameHostOptions"/>; delegates to the internal
/// <see cref="WebViewCefAccess"/>.
/// </summary>
public static class WebViewHandlers
{
    /// <summary>
    /// Assigns a <see cref="LifeSpanHandler"/> to the webview's browser. Returns false if
    /// the underlying browser hasn't been constructed yet.
    /// </summary>
    public static bool TrySetLifeSpanHandler(WebView webView, LifeSpanHandler handler) =>
        WebViewCefAccess.TrySetLifeSpanHandler(webView, handler);
}
