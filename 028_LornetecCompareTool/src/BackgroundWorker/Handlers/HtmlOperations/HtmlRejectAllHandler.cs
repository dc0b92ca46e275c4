/*
 * Rejects every revision in an annotated redline by calling HtmlCompareApi.RejectAll with this
 * class's image cache and returns the resulting document, or the exception message on failure.
 */
using System;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Html.Compare;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.HtmlOperations
{
    public class HtmlRejectAllHandler
    {
        /// <summary>
        /// Shared by all instances of this class, separate from the accept-all handler's cache.
        /// </summary>
        private static readonly ImageVariantCache _imageCache = new(50);

        public IpcMessageResponse Handle(HtmlRejectAll rejectAll)
        {
            try
            {
                // Reject-all takes the same data type as accept-all, built from just the annotated
                // redline.
                var data = new HtmlAcceptAllData(rejectAll.AnnotatedRedline);
                var result = HtmlCompareApi.RejectAll(data, _imageCache);
                return new IpcMessageResponse.ContentResponse(result.Document);
            }
            catch (Exception ex)
            {
                return new IpcMessageResponse.Failed(ex.Message);
            }
        }
    }
}
