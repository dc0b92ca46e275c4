/*
 * Accepts one revision of an annotated redline: the redline and revision id go to
 * HtmlCompareApi.AcceptRevision, and the returned document or the exception message becomes the
 * IPC response.
 */
using System;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Html.Compare;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.HtmlOperations
{
    public class HtmlAcceptRevisionHandler
    {
        /// <summary>
        /// Shared by all instances of this class only; each handler class constructs its own cache.
        /// </summary>
        private static readonly ImageVariantCache _imageCache = new(50);

        public IpcMessageResponse Handle(HtmlAcceptRevision accept)
        {
            try
            {
                var data = new HtmlAcceptData(accept.AnnotatedRedline, accept.RevisionId);
                var result = HtmlCompareApi.AcceptRevision(data, _imageCache);
                return new IpcMessageResponse.ContentResponse(result.Document);
            }
            catch (Exception ex)
            {
                // Exceptions never escape Handle; the caller receives a Failed response carrying
                // just the message.
                return new IpcMessageResponse.Failed(ex.Message);
            }
        }
    }
}
