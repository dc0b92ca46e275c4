using Avalonia.Platform.Storage;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Shell.Dms.Dialogs;
using WebViewControl;

namespace Lornetec.Sweeper.UI.Shell.Dms.Dialogs;

/// <summary>
/// Configures the browser inside a shell-owned DMS dialog window.
/// </summary>
public interface IDmsDialogBrowserSetup
{
    /// <summary>
    /// Configures a browser created under an integration-defined host.
    /// </summary>
    /// <param name="webView">Browser to configure.</param>
    /// <param name="host">Owning shell window.</param>
    void Apply(WebView webView, Avalonia.Controls.Window host);
}

/// <summary>
/// A shell-owned modal HTML dialog window.
/// </summary>
internal interface IDmsDialogWindow : IDisposable
{
    /// <summary>
    /// Gets the task completed with the objects the dialog returned.
    /// </summary>
    /// <value>Returned result objects.</value>
    Task<IReadOnlyList<Newtonsoft.Json.Linq.JObject>> Completion { get; }
}

/// <summary>
/// The native window calls a DMS dialog window needs: icon, title, owner,
/// z-order, DPI and sizing.
/// </summary>
internal interface IDialogWindowApi
{
    /// <summary>
    /// Retrieves the window icon handle.
    /// </summary>
    /// <param name="window">Native window handle.</param>
    /// <param name="small">True for the small icon.</param>
    /// <returns>Icon handle or zero.</returns>
    nint GetIcon(nint window, bool small);

    /// <summary>
    /// Retrieves the window class icon handle.
    /// </summary>
    /// <param name="window">Native window handle.</param>
    /// <param name="small">True for the small icon.</param>
    /// <returns>Icon handle or zero.</returns>
    nint GetClassIcon(nint window, bool small);

    /// <summary>
    /// Assigns an icon to a window.
    /// </summary>
    /// <param name="window">Native window handle.</param>
    /// <param name="small">True for the small icon.</param>
    /// <param name="icon">Icon handle.</param>
    void SetIcon(nint window, bool small, nint icon);

    /// <summary>
    /// Assigns window title text.
    /// </summary>
    /// <param name="window">Native window handle.</param>
    /// <param name="text">Title text.</param>
    void SetText(nint window, string text);

    /// <summary>
    /// Retrieves the root top-level handle for a window.
    /// </summary>
    /// <param name="window">Native window handle.</param>
    /// <returns>Root handle.</returns>
    nint GetRoot(nint window);

    /// <summary>
    /// Sets a window owner.
    /// </summary>
    /// <param name="window">Owned window handle.</param>
    /// <param name="owner">Owner window handle.</param>
    void SetOwner(nint window, nint owner);

    /// <summary>
    /// Returns whether a window has the topmost extended style.
    /// </summary>
    /// <param name="window">Native window handle.</param>
    /// <returns>True when topmost.</returns>
    bool IsTopmost(nint window);

    /// <summary>
    /// Applies native topmost ordering.
    /// </summary>
    /// <param name="window">Native window handle.</param>
    /// <param name="topmost">Whether topmost is requested.</param>
    void BringToTop(nint window, bool topmost);

    /// <summary>
    /// Returns the DPI of a window, as <c>GetDpiForWindow</c>; 0 when it
    /// cannot be determined.
    /// </summary>
    /// <param name="window">Native window handle.</param>
    /// <returns>DPI or 0.</returns>
    uint GetDpi(nint window);

    /// <summary>
    /// Retrieves a window's client size in device pixels.
    /// </summary>
    /// <param name="window">Native window handle.</param>
    /// <returns>Client size.</returns>
    System.Drawing.Size GetClientSize(nint window);

    /// <summary>
    /// Resizes a window so its client area matches
    /// <paramref name="client"/>, from the outer top-left corner.
    /// </summary>
    /// <param name="window">Native window handle.</param>
    /// <param name="client">Desired client size in device pixels.</param>
    void ResizeClient(nint window, System.Drawing.Size client);
}
