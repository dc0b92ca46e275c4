/*
 * Annotates the revisions in a redline by passing it to HtmlCompareApi.AnnotateRevisions with this
 * class's image cache, returning the annotated document as content or the exception message as a
 * failure.
 */
using System;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Html.Compare;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.HtmlOperations
{
    public class HtmlAnnotateRevisionsHandler
    {
        /// <summary>
        /// Lives for the process and is reused by every annotate request this class handles.
        /// </summary>
        private static readonly ImageVariantCache _imageCache = new(50);

        public IpcMessageResponse Handle(HtmlAnnotateRevisions annotate)
        {
            try
            {
                var data = new HtmlAnnotationData(annotate.Redline);
                var result = HtmlCompareApi.AnnotateRevisions(data, _imageCache);
                return new IpcMessageResponse.ContentResponse(result.Document);
            }
            catch (Exception ex)
            {
                // Failures are returned rather than thrown, so the caller always gets a response
                // object back.
                return new IpcMessageResponse.Failed(ex.Message);
            }
        }
    }
}
