using Xilium.CefGlue;

namespace Lornetec.WebFrame.Avalonia.BrowserHandlers
{
    /// <summary>
    /// Suppresses Chromium's built-in context menu - downloaded HTML pages must
    /// not expose browser UI to bundle authors.
    /// </summary>
    public class DefaultContextMenuHandler : CefContextMenuHandler
    {
        protected override void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model)
        {
            // Clearing the model leaves no items, so CEF shows no menu at all.
            model.Clear();
        }
    }
}
