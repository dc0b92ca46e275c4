using Xilium.CefGlue.Common.Handlers;

namespace Lornetec.WebFrame.Avalonia
{
    /// <summary>
    /// Public bridge to <see cref="WebViewCefAccess"/>. Since this assembly is the
    /// sanctioned place to reach into WebView's reflection targets, exposing the
    /// public helpers means every consumer goes through the same call path.
    /// </summary>
    public static class WebViewHandlers
    {
        /// <summary>
        /// Returns false when the underlying browser is not reachable yet; callers may retry later.
        /// </summary>
        public static bool TrySetLifeSpanHandler(WebViewControl.WebView webView, LifeSpanHandler handler)
            => WebViewCefAccess.TrySetLifeSpanHandler(webView, handler);
    }
}
