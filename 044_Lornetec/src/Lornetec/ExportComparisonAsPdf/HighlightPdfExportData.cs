/*
 * Bundles the highlight paths, change anchors and page alignment for both sides of a compared pair
 * of PDFs.
 */
using System.Collections.Generic;
using Lornetec.PDF.PDFium.Helpers;

namespace Lornetec.ExportComparisonAsPdf;

public record HighlightPdfExportData(
    IReadOnlyList<PdfHighlightPath> LeftHighlightPaths,
    IReadOnlyList<PdfHighlightPath> RightHighlightPaths,
    IReadOnlyList<ChangeAnchor> LeftAnchors,
    IReadOnlyList<ChangeAnchor> RightAnchors,
    IReadOnlyList<PdfPagePair> PageAlignment
);
