/*
 * Read-only bundle of the page-level inputs to reading order: page bounds, tables, obstacles,
 * gutters, XY cuts, PDF metadata, page index and an optional side.
 * ReadingOrderPageInformationBuilder assembles it and the wrapper passes it into
 * ReadingOrderHelper.
 */
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;
using System.Collections.Generic;
using static Lornetec.PDF.PDFium.PDFiumDocument;
using Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Segmentation;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder
{
    public class ReadingOrderPageInformation
    {
        public readonly Rectangle PageBounds;
        public readonly Rectangle[] Tables;
        public readonly HorizontalAndVerticalObstacles Obstacles;
        public readonly IReadOnlyList<Rectangle> Gutters;
        public readonly IReadOnlyList<XYCut> Cuts;
        /// <summary>
        /// Stays null when the constructor's optional side argument is omitted. The wrapper
        /// interpolates it into log text.
        /// </summary>
        public readonly Side? Side;
        private readonly PDFMetadata _pdfMetadata;
        /// <summary>
        /// The wrapper adds 1 when printing it, so messages show page 1 for index 0.
        /// </summary>
        private readonly int _pageIndex;

        public PDFMetadata PdfMetadata => _pdfMetadata;
        public int PageIndex => _pageIndex;

        public ReadingOrderPageInformation(Rectangle pageBounds, Rectangle[] tables,
            HorizontalAndVerticalObstacles obstacles, IReadOnlyList<Rectangle> gutters,
            IReadOnlyList<XYCut> cuts, PDFMetadata pdfMetadata, int pageIndex, Side? side = null)
        {
            Tables = tables;
            PageBounds = pageBounds;
            Obstacles = obstacles;
            Gutters = gutters;
            Cuts = cuts;
            _pdfMetadata = pdfMetadata;
            _pageIndex = pageIndex;
            Tables = tables;
            Side = side;
        }
    }
}
