#nullable enable
using Lornetec.PDF.PDFium;
using System.Drawing;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareRunner.PDFCompare {
    /// <summary>
    /// PdfColouredContentFinder finds pages in PDFs containing text, Paths etc. that match the given colours.
    /// This is useful to detect whether regionised changes (the ones coloured to colour codes) will likely end up on the page.
    /// </summary>
    static class PdfColouredContentFinder
    {
        public static IEnumerable<int> FindPagesWithColouredContent(string revisionFilePath,
            HashSet<Color> colours)
        {
            // The array is built before the using-scoped document is disposed, so pages are never
            // enumerated after disposal.
            using var doc = PDFiumDocument.Load(revisionFilePath);
            return doc.Pages.Where(page => PageHasColouredContent(page, colours))
                .Select(page => page.PageIndex).ToArray();
        }

        private static bool PageHasColouredContent(PDFiumDocument.Page page, HashSet<Color> colours)
        {
            // Text is checked first, so path objects are only scanned when no character matches.
            if (page.TextCharacters.Any(t => t.FontSettings.Color.IsAnyOf(colours)))
                return true;

            // A path counts if either its fill or its stroke matches; paths with neither colour
            // contribute nothing.
            return page.Content.PathObjects.SelectMany((path) => new[] {
               path.RawUntransformedPath.Fill?.Color,
               path.RawUntransformedPath.Stroke?.Color
            }).WhereNotNull().Any(color => color!.Value.IsAnyOf(colours));
        }
    }
}
