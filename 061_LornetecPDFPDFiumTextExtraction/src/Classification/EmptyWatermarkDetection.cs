/*
 * Passes every page through as body text without detecting any watermark. Each input page lazily
 * yields one classification, in input order, with all of its fragments as body and an empty
 * floating set.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification
{
    public class EmptyWatermarkDetection : IWatermarkDetection
    {
        public IEnumerable<PageWatermarkClassification> ClassifyPageFragments(
            IEnumerable<IEnumerable<Fragment>> allPageFragments)
        {
            foreach (IEnumerable<Fragment> pageFragments in allPageFragments)
            {
                yield return new PageWatermarkClassification(pageFragments, Enumerable.Empty<Fragment>());
            }
        }
    }
}
