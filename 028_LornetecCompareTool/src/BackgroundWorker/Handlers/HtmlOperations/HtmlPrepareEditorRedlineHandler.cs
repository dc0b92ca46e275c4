/*
 * Prepares a redline for the editor: the redline and layout option go to
 * HtmlCompareApi.PrepareEditorRedline, and the returned document text becomes the content
 * response.
 */
using System;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Html.Compare;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.HtmlOperations
{
    public class HtmlPrepareEditorRedlineHandler
    {
        public IpcMessageResponse Handle(HtmlPrepareEditorRedline prepare)
        {
            try
            {
                // Built exactly as in the serialize handler; only the API call that consumes it
                // differs.
                var data = new HtmlEditorRedlineData(prepare.Redline, prepare.LayoutOptimisation);
                var result = HtmlCompareApi.PrepareEditorRedline(data);
                return new IpcMessageResponse.ContentResponse(result.Document);
            }
            catch (Exception ex)
            {
                // Any exception is reduced to its message in a Failed response.
                return new IpcMessageResponse.Failed(ex.Message);
            }
        }
    }
}
