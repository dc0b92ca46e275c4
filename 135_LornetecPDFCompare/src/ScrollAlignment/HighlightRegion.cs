/*
 * Records one page index with one bounding rectangle, both set once by the constructor and
 * readonly afterwards.
 */
using Lornetec.PDF.Common.Primitives;
using System;

namespace Lornetec.PDF.Compare.ScrollAlignment
{
    [Serializable]
    public class HighlightRegion
    {
        public readonly int PageIndex;
        public readonly Rectangle HighlightBoundingRectangle;

        /// <summary>
        /// Stores both arguments as given, without validating the page index.
        /// </summary>
        public HighlightRegion(int pageIndex, Rectangle highlightBoundingRectangle)
        {
            PageIndex = pageIndex;
            HighlightBoundingRectangle = highlightBoundingRectangle;
        }
    }
}
