using Xilium.CefGlue;

namespace Lornetec.WebFrame.Avalonia.BrowserHandlers
{
    /// <summary>
    /// Permits downloads and hands each one to CEF's save dialog with the
    /// suggested file name.
    /// </summary>
    public class SaveFileDownloadHandler : CefDownloadHandler
    {
        /// <summary>
        /// Every download is allowed, whatever the URL or method.
        /// </summary>
        protected override bool CanDownload(CefBrowser browser, string url, string requestMethod)
        {
            return true;
        }

        /// <summary>
        /// Continues the download, showing the save dialog.
        /// </summary>
        protected override void OnBeforeDownload(CefBrowser browser, CefDownloadItem downloadItem,
            string suggestedName, CefBeforeDownloadCallback callback)
        {
            // The callback is disposed right after Continue; it is not kept for later use.
            using (callback)
            {
                callback.Continue(suggestedName, showDialog: true);
            }
        }
    }
}
