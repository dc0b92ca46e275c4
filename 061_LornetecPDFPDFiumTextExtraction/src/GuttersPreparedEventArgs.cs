/*
 * Event data pairing a list of gutter rectangles with the index of their page. The constructor
 * stores both as given, keeping the caller's list reference.
 */
using System.Collections.Generic;
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    public class GuttersPreparedEventArgs: System.EventArgs
    {
        private readonly IReadOnlyList<Rectangle> Gutterz;
        private readonly int PageIndexz;

        public GuttersPreparedEventArgs(IReadOnlyList<Rectangle> gutters, int pageIndex)
        {
            PageIndexz = pageIndex;
            Gutterz = gutters;
        }

        public IReadOnlyList<Rectangle> Gutters => Gutterz;
        public int PageIndex => PageIndexz;
    }
}
