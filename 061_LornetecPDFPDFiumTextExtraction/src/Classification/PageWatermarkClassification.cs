/*
 * Holds a page split into body and floating fragments. Both inputs are copied into lists at
 * construction, so lazy sequences are enumerated only once. WatermarkCandidate pairs a fragment
 * index on a page with the evidence still needed before WatermarkDetection treats that fragment as
 * a watermark.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification
{
    public class PageWatermarkClassification
    {
        private readonly IReadOnlyList<Fragment> bodyFragments;
        private readonly IReadOnlyList<Fragment> floatingFragments;

        public IReadOnlyList<Fragment> BodyFragments {
            get { return bodyFragments; }
        }
        public IReadOnlyList<Fragment> FloatingFragments {
            get { return floatingFragments; }
        }

        public PageWatermarkClassification(IEnumerable<Fragment> bodyFragments, IEnumerable<Fragment> floatingFragments)
        {
            this.bodyFragments     = bodyFragments.ToList();
            this.floatingFragments = floatingFragments.ToList();
        }
    }

    public struct WatermarkCandidate
    {
        public readonly int FragmentIndex;
        public readonly Kind CandidateKind;

        public WatermarkCandidate(int fragmentIndex, Kind candidateKind)
        {
            FragmentIndex = fragmentIndex;
            CandidateKind = candidateKind;
        }

        /// <summary>
        /// A cross-page match in WatermarkDetection raises the first kind to RequiresTextOverlap
        /// and the second to DefinitelyIsWatermark. Only the last three kinds can end up in the
        /// floating set.
        /// </summary>
        public enum Kind
        {
            RequiresAcrossPageMatchAndTextOverlap,
            RequiresAcrossPageMatchOrTextOverlap,
            RequiresTextOverlap,
            DefinitelyIsWatermark,
        }
    }
}
