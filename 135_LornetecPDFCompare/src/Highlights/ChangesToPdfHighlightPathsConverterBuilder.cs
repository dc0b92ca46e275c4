/*
 * Builds a highlight-path converter whose colors come from optional custom colors, with vanilla
 * export off by default.
 */
using Lornetec.PDF.Common.Exports;

namespace Lornetec.PDF.Compare.Highlights
{
    public static class ChangesToPdfHighlightPathsConverterBuilder
    {
        public static ChangesToPdfHighlightPathsConverter Build(Colors customColors = null, bool forceVanillaExport = false)
        {
            return new ChangesToPdfHighlightPathsConverter(
                new PdfExportColorsProvider(customColors),
                forceVanillaExport);
        }
    }
}
