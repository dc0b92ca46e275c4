/*
 * Sends the original and modified HTML through HtmlCompareApi's email-processing call, without any
 * image cache, and returns the result serialized to JSON or the exception message as a failure.
 */
using System;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Html.Compare;
using Lornetec.Json;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.HtmlOperations
{
    public class HtmlObfuscateEmailsHandler
    {
        public IpcMessageResponse Handle(HtmlObfuscateEmails obfuscate)
        {
            try
            {
                var data = new HtmlObfuscateData(obfuscate.Original, obfuscate.Modified);
                var result = HtmlCompareApi.ObfuscateEmails(data);
                // The whole result object is serialized rather than a single Document string.
                return new IpcMessageResponse.ContentResponse(result.ToJson());
            }
            catch (Exception ex)
            {
                return new IpcMessageResponse.Failed(ex.Message);
            }
        }
    }
}
