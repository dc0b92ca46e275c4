using Avalonia.Controls;
using WebViewControl;

namespace Lornetec.Dms.Avalonia.Dialogs;

/// <summary>
/// Applies nothing to a dialog's browser.
/// </summary>
internal sealed class NoOpDmsDialogBrowserSetup : IDmsDialogBrowserSetup
{
    /// <summary>
    /// Intentionally empty: the web view and window are left exactly as created.
    /// </summary>
    public void Apply(WebView webView, Window host) { }
}
