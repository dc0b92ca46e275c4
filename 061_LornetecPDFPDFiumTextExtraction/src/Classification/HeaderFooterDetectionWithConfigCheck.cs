/*
 * Chooses, on every call, between the full header and footer detector and the empty one. The
 * choice follows EnableHeaderFooterDetection in the injected comparison context's algorithm
 * configuration. Both detectors are injected and held, and the flag is read at call time rather
 * than at construction.
 */
using System.Collections.Generic;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;
using Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification
{
    public class HeaderFooterDetectionWithConfigCheck : IHeaderFooterDetection
    {
        private readonly EmptyHeaderFooterDetection emptyHeaderFooterDetection;
        private readonly HeaderFooterDetector headerFooterDetection;
        private readonly ComparisonContext comparisonContext;

        public HeaderFooterDetectionWithConfigCheck(
            EmptyHeaderFooterDetection emptyHeaderFooterDetection,
            HeaderFooterDetector headerFooterDetection,
            ComparisonContext comparisonContext
            )
        {
            this.emptyHeaderFooterDetection = emptyHeaderFooterDetection;
            this.headerFooterDetection = headerFooterDetection;
            this.comparisonContext = comparisonContext;
        }

        public IEnumerable<PageHeaderFooterClassification> DetectHeadersAndFooters(
            IEnumerable<IReadOnlyList<Fragment>> allPageFragments,
            IEnumerable<HorizontalAndVerticalObstacles> allObstacles,
            IEnumerable<Size> pageSizes)
        {
            // All three sequences go unchanged to whichever detector is chosen, so that detector's
            // output is returned as is.
            if (comparisonContext.AlgoConfig.EnableHeaderFooterDetection)
            {
                return headerFooterDetection.DetectHeadersAndFooters(allPageFragments, allObstacles, pageSizes);
            }
            return emptyHeaderFooterDetection.DetectHeadersAndFooters(allPageFragments, allObstacles, pageSizes);
        }
    }
}
