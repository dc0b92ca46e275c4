/*
 * Declares a detector that turns per-page fragment sequences into watermark classifications for
 * those pages.
 */
using System.Collections.Generic;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification
{
    public interface IWatermarkDetection
    {
        IEnumerable<PageWatermarkClassification> ClassifyPageFragments(IEnumerable<IEnumerable<Fragment>> allPageFragments);
    }
}
