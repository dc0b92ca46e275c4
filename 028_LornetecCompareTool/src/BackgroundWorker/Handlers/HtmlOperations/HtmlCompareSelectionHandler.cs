/*
 * Compares a selection of the original and modified HTML and answers with content in every case:
 * on success the JSON result, on failure a JSON error payload built by HtmlCompareApi, so errors
 * from this handler never arrive as a Failed response.
 */
using System;
using System.Threading.Tasks;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Html.Compare;
using Lornetec.Json;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.HtmlOperations
{
    public class HtmlCompareSelectionHandler
    {
        private static readonly ImageVariantCache _imageCache = new(50);

        public async Task<IpcMessageResponse> Handle(HtmlCompareSelection compare)
        {
            try
            {
                var data = new HtmlSelectionCompareData(
                    compare.Original,
                    compare.Modified,
                    compare.Selection,
                    compare.LayoutOptimisation,
                    compare.CompareImages);
                var result = await HtmlCompareApi.CompareSelection(data, _imageCache).ConfigureAwait(false);
                return new IpcMessageResponse.ContentResponse(result.ToJson());
            }
            catch (HtmlSelectionCompareException ex)
            {
                // The selection-specific exception must be caught before the general catch below,
                // which would otherwise take it and report it as unexpected.
                return new IpcMessageResponse.ContentResponse(HtmlCompareApi.CreateSelectionErrorResponse(ex).ToJson());
            }
            catch (Exception ex)
            {
                // Any other exception becomes an unexpected-error JSON payload; an exception
                // thrown while building either error payload is not caught here and leaves Handle.
                return new IpcMessageResponse.ContentResponse(HtmlCompareApi.CreateUnexpectedErrorResponse(ex).ToJson());
            }
        }
    }
}
