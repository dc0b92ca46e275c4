using System;
using System.Diagnostics;
using CefSharp;
using log4net;

namespace Lornetec.WebFrame.BrowserHandlers;

/// <summary>
/// Life span handler for webframe popups: only hands http/https URLs to the
/// openInBrowser callback and discards anything else (e.g. javascript:void(0))
/// instead of letting CEF spin up a throwaway popup window.
/// </summary>
public sealed class SystemBrowserLifeSpanHandler : ILifeSpanHandler
{
    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Invoked with no null check, so a null delegate throws on the first http or https popup.
    /// </summary>
    private Action<Uri> openInBrowser;

    public SystemBrowserLifeSpanHandler(Action<Uri> openInBrowser)
    {
        this.openInBrowser = openInBrowser;
    }

    public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
    {
        // Cancel the popup regardless; only surface real web links in the system
        // browser.
        newBrowser = null;

        // Relative, malformed and non-web schemes such as javascript: fall through silently.
        if (Uri.TryCreate(targetUrl, UriKind.Absolute, out var target))
            if (target.Scheme == Uri.UriSchemeHttps || target.Scheme == Uri.UriSchemeHttp)
                this.openInBrowser(target);

        return true;
    }

    public void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {
    }

    public bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {
        return false;
    }

    public void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
    {
    }

    private static void OpenInBrowser(Uri uri)
    {
        try
        {
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // Only scheme, host and path are logged, leaving out query string and fragment.
            log.Warn($"Could not open {uri.GetLeftPart(UriPartial.Path)} in the default browser", ex);
        }
    }
}
