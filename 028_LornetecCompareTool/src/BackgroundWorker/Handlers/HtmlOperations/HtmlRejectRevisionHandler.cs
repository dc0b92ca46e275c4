/*
 * Rejects one revision: the annotated redline and revision id are packed into HtmlAcceptData and
 * passed to HtmlCompareApi.RejectRevision, whose document becomes the content response.
 */
using System;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Html.Compare;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.HtmlOperations
{
    public class HtmlRejectRevisionHandler
    {
        private static readonly ImageVariantCache _imageCache = new(50);

        public IpcMessageResponse Handle(HtmlRejectRevision reject)
        {
            try
            {
                // The same data type carries the id for both accepting and rejecting a single
                // revision.
                var data = new HtmlAcceptData(reject.AnnotatedRedline, reject.RevisionId);
                var result = HtmlCompareApi.RejectRevision(data, _imageCache);
                return new IpcMessageResponse.ContentResponse(result.Document);
            }
            catch (Exception ex)
            {
                // Failures become Failed responses carrying only the message.
                return new IpcMessageResponse.Failed(ex.Message);
            }
        }
    }
}
