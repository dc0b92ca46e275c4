using Xilium.CefGlue;

namespace Lornetec.WebFrame.Avalonia.BrowserHandlers;

/// <summary>
/// A browser download handler that allows every download and continues it under the
/// suggested file name, showing the "Save As" dialog.
/// </summary>
public class SaveFileDownloadHandler : CefDownloadHandler
{
    protected override bool CanDownload(CefBrowser browser, string url, string requestMethod)
    {
        // Allows every download, whatever its URL or request method.
        return true;
    }

    protected override void OnBeforeDownload(CefBrowser browser, CefDownloadItem downloadItem, string suggestedName, CefBeforeDownloadCallback callback)
    {
        // The callback is released once Continue has been called. The user can still cancel in the
        // Save As dialog.
        using (callback)
        {
            // Continue the download with the suggested filename and show the "Save As" dialog.
            callback.Continue(suggestedName, showDialog: true);
        }
    }
}
