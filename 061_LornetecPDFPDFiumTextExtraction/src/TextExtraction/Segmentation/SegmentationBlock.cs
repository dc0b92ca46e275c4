using System.Collections.Generic;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Segmentation
{
    /// <summary>
    /// A rectangular block of bounds and contents. Used in the process of segmenting
    /// LineBuckets and Merging, Splitting and Modifying them according to obstacles.
    /// </summary>
    /// <typeparam name="T">Content to be written</typeparam>
    public class SegmentationBlock<T>
    {
        /// <summary>
        /// Bounds are fixed at construction; nothing here checks that they cover the contents.
        /// </summary>
        private readonly Rectangle _bounds;
        private readonly IReadOnlyList<T> _contents;

        /// <summary>
        /// Gets the bounds.
        /// </summary>
        /// <value>
        /// The bounds.
        /// </value>
        public Rectangle Bounds => _bounds;

        /// <summary>
        /// Gets the contents.
        /// </summary>
        /// <value>
        /// The contents.
        /// </value>
        public IReadOnlyList<T> Contents => _contents;

        /// <summary>
        /// Initializes a new instance of the <see cref="SegmentationBlock{T}" /> class.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="contents">The contents.</param>
        public SegmentationBlock(Rectangle bounds, IEnumerable<T> contents)
        {
            _bounds = bounds;
            // The contents are copied into a read-only collection at construction, so the input
            // sequence is enumerated exactly once.
            _contents = contents.ToReadOnlyCollection();
        }
    }
}
