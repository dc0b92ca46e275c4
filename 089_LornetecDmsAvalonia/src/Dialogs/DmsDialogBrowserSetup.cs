/*
 * Wires a WebView's popup handling to its host window's owner details and to the system browser.
 */
using Avalonia.Controls;

using Lornetec.WebFrame.Avalonia;

using log4net;

using WebViewControl;

namespace Lornetec.Dms.Avalonia.Dialogs;

internal sealed partial class DmsDialogBrowserSetup : IDmsDialogBrowserSetup
{
    private static readonly ILog s_log = LogManager.GetLogger(typeof(DmsDialogBrowserSetup));
    private readonly IDialogWindowApi _windows;

    public DmsDialogBrowserSetup(IDialogWindowApi windows)
        => _windows = windows;

    public void Apply(WebView webView, Window host)
    {
        // The handler receives the Current method rather than a snapshot, so it always sees the
        // latest owner.
        DmsDialogOwners owners = new(host, _windows);
        DmsDialogPopupLifeSpanHandler handler = new(
            owners.Current,
            _windows,
            OpenInSystemBrowser);
        // Closing the host notifies the handler's popup tracking.
        host.Closed += (_, _) => handler.Popups.DialogClosed();

        // If the handler cannot be attached, the failure is only logged and Apply returns
        // normally.
        if (!WebViewHandlers.TrySetLifeSpanHandler(webView, handler))
        {
            s_log.Error("DMS dialog browser control not found; sign-in popups stay blocked.");
        }
    }

    private static void OpenInSystemBrowser(string url)
        => Lornetec.WebFrame.Avalonia.BrowserHandlers.SystemBrowser.Open(new Uri(url));
}
