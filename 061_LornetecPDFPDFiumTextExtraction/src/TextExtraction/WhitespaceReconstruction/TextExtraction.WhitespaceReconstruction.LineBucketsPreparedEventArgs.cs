/*
 * Wraps a sequence of line buckets as event data. The constructor stores the sequence reference
 * without copying it, and the getter exposes it read-only.
 */
namespace Lornetec.PDF.PDFiumTextExtraction.TextExtraction.WhitespaceReconstruction
{
    using System;
    using System.Collections.Generic;

    public class LineBucketsPreparedEventArgs : EventArgs
    {
        private readonly IEnumerable<LineBucket> _lineBuckets;

        public IEnumerable<LineBucket> LineBuckets
        {
            get
            {
                return this._lineBuckets;
            }
        }

        public LineBucketsPreparedEventArgs(IEnumerable<LineBucket> lineBuckets)
        {
            this._lineBuckets = lineBuckets;
        }
    }
}
