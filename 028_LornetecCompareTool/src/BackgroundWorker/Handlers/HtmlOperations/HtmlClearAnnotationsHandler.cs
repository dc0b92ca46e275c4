/*
 * Handles two message types, clearing annotations either from a whole redline or from a fragment;
 * both public overloads build an HtmlAnnotationData and defer the call to one private helper that
 * owns the error handling.
 */
using System;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Html.Compare;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.HtmlOperations
{
    public class HtmlClearAnnotationsHandler
    {
        public IpcMessageResponse Handle(HtmlClearAnnotations clear) =>
            Handle(() => HtmlCompareApi.ClearAnnotations(new HtmlAnnotationData(clear.Redline)));

        public IpcMessageResponse Handle(HtmlClearFragmentAnnotations clear) =>
            Handle(() => HtmlCompareApi.ClearFragmentAnnotations(new HtmlAnnotationData(clear.Redline)));

        /// <summary>
        /// The API call arrives as a delegate so that it runs inside this try block; evaluating it
        /// in the public overloads would let its exceptions escape.
        /// </summary>
        private static IpcMessageResponse Handle(Func<HtmlDocumentResponse> clear)
        {
            try
            {
                // No image cache is involved here, unlike the accept, reject and annotate
                // handlers.
                return new IpcMessageResponse.ContentResponse(clear().Document);
            }
            catch (Exception ex)
            {
                return new IpcMessageResponse.Failed(ex.Message);
            }
        }
    }
}
