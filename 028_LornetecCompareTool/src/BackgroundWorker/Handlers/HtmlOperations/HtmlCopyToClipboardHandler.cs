/*
 * Writes head and body HTML to the clipboard through WordHtmlClipboardWriter and answers with an
 * empty response on success or the exception message on failure.
 */
using System;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.HtmlClipboard;
using Lornetec.CompareTool.Ipc.NamedPipe;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.HtmlOperations
{
    public class HtmlCopyToClipboardHandler
    {
        public IpcMessageResponse Handle(HtmlCopyToClipboard message)
        {
            try
            {
                WordHtmlClipboardWriter.WriteToClipboard(message.HeadContent, message.BodyContent);
                // Empty signals success with no payload, since the clipboard itself now holds the
                // output.
                return new IpcMessageResponse.Empty();
            }
            catch (Exception ex)
            {
                return new IpcMessageResponse.Failed(ex.Message);
            }
        }
    }
}
