/*
 * Turns an accept-all request into a call to HtmlCompareApi.AcceptAll and wraps the resulting
 * document, or the exception message, in an IPC response.
 */
using System;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Html.Compare;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.HtmlOperations
{
    public class HtmlAcceptAllHandler
    {
        /// <summary>
        /// Static, so every instance of this handler shares one cache, while each other handler
        /// class keeps its own separate cache.
        /// </summary>
        private static readonly ImageVariantCache _imageCache = new(50);

        public IpcMessageResponse Handle(HtmlAcceptAll acceptAll)
        {
            try
            {
                var data = new HtmlAcceptAllData(acceptAll.AnnotatedRedline);
                var result = HtmlCompareApi.AcceptAll(data, _imageCache);
                return new IpcMessageResponse.ContentResponse(result.Document);
            }
            catch (Exception ex)
            {
                // Any failure is reported as Failed with only the message text; the stack trace is
                // dropped.
                return new IpcMessageResponse.Failed(ex.Message);
            }
        }
    }
}
