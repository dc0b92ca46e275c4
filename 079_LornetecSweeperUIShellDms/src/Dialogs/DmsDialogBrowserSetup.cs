using System.Diagnostics;
using Avalonia.Controls;
using Lornetec.WebFrame.Avalonia;
using WebViewControl;
using ILog = log4net.ILog;
using LogManager = log4net.LogManager;

namespace Lornetec.Sweeper.UI.Shell.Dms.Dialogs;

/// <summary>
/// Gives every main-window browser a popup handler: popup requests are handed to the DMS dialog handler,
/// which is given the host window as owner and can fall back to the system browser.
/// </summary>
internal sealed class DmsDialogBrowserSetup : IDmsDialogBrowserSetup
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DmsDialogBrowserSetup));

    private readonly IDialogWindowApi _windows;

    /// <summary>Takes the window seam that reads the host's native handle and icons.</summary>
    public DmsDialogBrowserSetup(IDialogWindowApi windows) => _windows = windows;

    public void Apply(WebView webView, Window host)
    {
        // The owner is read on the UI thread when the host window opens, and read back by the popup handler.
        var owner = DmsDialogOwner.None;
        // This is written on the UI thread and read by the popup handler through the getter below.
        // Volatile makes the later write visible there. Until Opened fires, the handler sees None.
        host.Opened += (_, _) => Volatile.Write(
            ref owner, DmsDialogOwner.Read(_windows, host.TryGetPlatformHandle()?.Handle ?? nint.Zero, host.Title));

        // The lambda captures the local variable, not its current value. Popups opened after the
        // host window opens therefore get the real owner.
        var popups = new DmsDialogPopupLifeSpanHandler(() => Volatile.Read(ref owner), _windows, OpenInSystemBrowser);

        // Close any open dialog popups when the host window closes.
        host.Closed += (_, _) => popups.Popups.DialogClosed();

        // Failure is only logged. Apply still returns normally, and popups stay blocked.
        if (!WebViewHandlers.TrySetLifeSpanHandler(webView, popups))
        {
            Log.Error("DMS dialog browser control not found; sign-in popups stay blocked.");
        }
    }

    private static void OpenInSystemBrowser(string? url)
    {
        // Only absolute http and https URLs reach the shell. Other schemes, such as file, are
        // refused before Process.Start. Uri.Scheme is lower-case, so the ordinal comparison holds.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
        {
            Log.Warn("Refused to open a DMS dialog link that is not a web address.");
            return;
        }

        try
        {
            // With UseShellExecute, the URL opens in the system's default handler. The using
            // disposes the returned Process, and a null return is allowed.
            using var _ = Process.Start(new ProcessStartInfo(url!) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Log.Warn("Could not open a DMS dialog link in the system browser.", ex);
        }
    }
}
