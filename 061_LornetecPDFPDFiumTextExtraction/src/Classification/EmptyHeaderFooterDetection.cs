/*
 * Implements IHeaderFooterDetection without any analysis, giving each page a classification built
 * from two empty fragment arrays, that page's own fragments and two nulls.
 */
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification
{
    public class EmptyHeaderFooterDetection : IHeaderFooterDetection
    {
        public IEnumerable<PageHeaderFooterClassification> DetectHeadersAndFooters(IEnumerable<IReadOnlyList<Fragment>> allPageFragments, IEnumerable<HorizontalAndVerticalObstacles> allObstacles, IEnumerable<Size> pageSizes)
        {
            // Obstacles and page sizes are ignored; ToArray evaluates at once, so the page
            // sequence is enumerated a single time.
            return allPageFragments.Select(fragments => new PageHeaderFooterClassification(
                new Fragment[] { },
                new Fragment[] { },
                fragments,
                null,
                null
            )).ToArray();
        }
    }
}
