/*
 * Runs an asynchronous comparison of the original and modified HTML, using the layout and image
 * options from the message, and returns the whole result serialized to JSON rather than a single
 * document string.
 */
using System;
using System.Threading.Tasks;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Html.Compare;
using Lornetec.Json;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.HtmlOperations
{
    public class HtmlCompareHandler
    {
        private static readonly ImageVariantCache _imageCache = new(50);

        public async Task<IpcMessageResponse> Handle(HtmlCompare compare)
        {
            try
            {
                var data = new HtmlCompareData(compare.Original, compare.Modified, compare.LayoutOptimisation, compare.CompareImages);
                // ConfigureAwait(false) lets the rest of the method resume on any thread instead
                // of the captured context.
                var result = await HtmlCompareApi.Compare(data, _imageCache).ConfigureAwait(false);
                // ToJson comes from Lornetec.Json; the caller receives the full result object, not
                // just one document.
                return new IpcMessageResponse.ContentResponse(result.ToJson());
            }
            catch (Exception ex)
            {
                return new IpcMessageResponse.Failed(ex.Message);
            }
        }
    }
}
