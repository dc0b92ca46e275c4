using Avalonia.Controls;
using WebViewControl;

namespace Lornetec.Dms.Avalonia.Dialogs;

/// <summary>
/// Lets a host application set up the browser of the DMS dialog windows.
/// </summary>
public interface IDmsDialogBrowserSetup
{
    /// <summary>
    /// Called with a dialog's web view and the host window it is being put in.
    /// </summary>
    void Apply(WebView webView, Window host);
}
