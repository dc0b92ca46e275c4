/*
 * Accepts every download and, before it starts, asks CEF to show a Save As dialog prefilled with
 * the suggested file name; progress updates are ignored.
 */
using CefSharp;

namespace Lornetec.WebFrame.BrowserHandlers;

/// <summary>
/// Simple file download handler that shows a Save As dialog.
/// </summary>
public class SaveFileDownloadHandler : IDownloadHandler
{
    public bool CanDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, string url, string requestMethod)
    {
        return true;
    }

    public bool OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
    {
        // The using block disposes the callback after Continue, and a callback that is already
        // disposed is skipped.
        if (!callback.IsDisposed)
        {
            using (callback)
            {
                callback.Continue(downloadItem.SuggestedFileName, showDialog: true);
            }
        }

        return true;
    }

    public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
    {

    }
}
