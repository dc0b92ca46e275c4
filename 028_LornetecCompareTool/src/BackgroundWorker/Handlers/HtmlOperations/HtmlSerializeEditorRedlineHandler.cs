/*
 * Serializes an editor redline back to a document via HtmlCompareApi.SerializeEditorRedline, using
 * the redline and layout option from the message, and answers with that document or the exception
 * message.
 */
using System;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Html.Compare;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.HtmlOperations
{
    public class HtmlSerializeEditorRedlineHandler
    {
        public IpcMessageResponse Handle(HtmlSerializeEditorRedline serialize)
        {
            try
            {
                // Built the same way as in the prepare handler, so both editor calls take
                // identical inputs.
                var data = new HtmlEditorRedlineData(serialize.Redline, serialize.LayoutOptimisation);
                var result = HtmlCompareApi.SerializeEditorRedline(data);
                return new IpcMessageResponse.ContentResponse(result.Document);
            }
            catch (Exception ex)
            {
                return new IpcMessageResponse.Failed(ex.Message);
            }
        }
    }
}
