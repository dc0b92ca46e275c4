using System.Reflection;
using log4net;
using WebViewControl;
using Xilium.CefGlue;
using Xilium.CefGlue.Common;
using Xilium.CefGlue.Common.Handlers;

namespace Lornetec.WebFrame.Avalonia
{
    /// <summary>
    /// Reflection bridge for WebView's internals. No public surface exposes the active
    /// CEF client handlers or <see cref="CefBrowserHost"/>, so installing a dialog handler or
    /// forcing a paint refresh requires reaching into <c>WebView.UnderlyingBrowser.UnderlyingBrowser</c>.
    /// </summary>
    internal static class WebViewCefAccess
    {
        /// <summary>
        /// Both lookups are cached once per process; null means the WebView library no longer has
        /// that member.
        /// </summary>
        private static readonly PropertyInfo? ChromiumProp =
            typeof(WebView).GetProperty("UnderlyingBrowser", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly PropertyInfo? CefBrowserProp =
            typeof(BaseCefBrowser).GetProperty("UnderlyingBrowser", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>Whether all reflection targets resolve - a single signal so a missing target fails fast in tests.</summary>
        internal static bool ReflectionTargetsResolve =>
            ChromiumProp != null && typeof(BaseCefBrowser).IsAssignableFrom(ChromiumProp.PropertyType) &&
            CefBrowserProp != null && typeof(CefBrowser).IsAssignableFrom(CefBrowserProp.PropertyType);

        /// <summary>Returns the live <see cref="CefBrowserHost"/>, or null if any reflection step fails.</summary>
        public static CefBrowserHost? GetBrowserHost(WebView webView)
        {
            var baseBrowser = ChromiumProp?.GetValue(webView) as BaseCefBrowser;
            // Any null step yields null; the browser object does not exist until CEF has created
            // it.
            var underlying = baseBrowser == null ? null : CefBrowserProp?.GetValue(baseBrowser) as CefBrowser;
            return underlying?.GetHost();
        }

        /// <summary>Installs a CefGlue <see cref="DialogHandler"/> on the active CEF context. Idempotent.</summary>
        public static bool TrySetDialogHandler(WebView webView, DialogHandler handler)
        {
            if (ChromiumProp?.GetValue(webView) is not BaseCefBrowser baseBrowser)
                return false;
            // Assigning a second time replaces the handler, so repeated calls are harmless.
            baseBrowser.DialogHandler = handler;
            return true;
        }

        /// <summary>Installs a CefGlue life-span handler on the active CEF context.</summary>
        public static bool TrySetLifeSpanHandler(WebView webView, LifeSpanHandler handler)
        {
            if (ChromiumProp?.GetValue(webView) is not BaseCefBrowser baseBrowser)
                return false;
            baseBrowser.LifeSpanHandler = handler;
            return true;
        }
    }
}
