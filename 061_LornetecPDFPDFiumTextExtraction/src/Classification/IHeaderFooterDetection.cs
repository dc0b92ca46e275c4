/*
 * Declares a detector that takes each page's fragment list, obstacles and page size as three
 * parallel sequences and returns header and footer classifications for pages.
 */
using System.Collections.Generic;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification
{
    public interface IHeaderFooterDetection
    {
        IEnumerable<PageHeaderFooterClassification> DetectHeadersAndFooters(
            IEnumerable<IReadOnlyList<Fragment>> allPageFragments,
            IEnumerable<Obstacles.HorizontalAndVerticalObstacles> allObstacles,
            IEnumerable<Common.Primitives.Size> pageSizes);
    }
}
