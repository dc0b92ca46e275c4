/*
 * Carries paragraph buckets as event data. The array from the constructor is exposed through
 * IReadOnlyList without copying, so later changes the sender makes to that array stay visible.
 */
namespace Lornetec.PDF.PDFiumTextExtraction.TextExtraction.WhitespaceReconstruction
{
    using System;
    using System.Collections.Generic;

    public class ParagraphBucketsPreparedEventArgs : EventArgs
    {
        private readonly IReadOnlyList<ParagraphBucket> _paragraphBuckets;

        public IReadOnlyList<ParagraphBucket> ParagraphBuckets
        {
            get
            {
                return this._paragraphBuckets;
            }
        }

        public ParagraphBucketsPreparedEventArgs(ParagraphBucket[] paragraphBuckets)
        {
            this._paragraphBuckets = paragraphBuckets;
        }
    }
}
