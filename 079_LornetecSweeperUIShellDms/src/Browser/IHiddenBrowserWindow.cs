using Xilium.CefGlue;

namespace Lornetec.Sweeper.UI.Shell.Dms.Browser;

/// <summary>
/// Supplies the window of a browser that is never shown.
/// </summary>
public interface IHiddenBrowserWindow
{
    /// <summary>
    /// Creates the window info for a hidden browser.
    /// </summary>
    /// <returns>The window info.</returns>
    CefWindowInfo Create();
}
