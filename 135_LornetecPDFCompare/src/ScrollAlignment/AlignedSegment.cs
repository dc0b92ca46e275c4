using System;
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.Compare.ScrollAlignment
{
    /// <summary>
    /// A segment of a curve going through UV space.
    /// </summary>
    [Serializable]
    internal sealed class AlignedSegment
    {
        public readonly AlignedPosition Start;
        public readonly AlignedPosition End;
        public readonly AlignedVector Length;
        public readonly double AlignmentWeight;

        public AlignedSegment(AlignedPosition start, AlignedPosition end, double alignmentWeight)
        {
            Start = start;
            End = end;
            Length = End - Start;
            AlignmentWeight = alignmentWeight;
        }

        /// <summary>
        /// The segment running through a left document stretch and a right one together, start to
        /// start and end to end.
        /// </summary>
        public AlignedSegment(DocumentSegment left, DocumentSegment right, double alignmentWeight)
            : this(new AlignedPosition(left.Start, right.Start), new AlignedPosition(left.End, right.End), alignmentWeight)
        {
        }

        /// <summary>
        /// The segment of a pair of equal rectangles (in document coordinates), running from their
        /// tops to their bottoms. It weighs by the share of the document width the rectangles
        /// cover, averaged over both sides, so full-width text weighs like the full document (1).
        /// </summary>
        public AlignedSegment(Rectangle left, Rectangle right, double leftDocumentWidth, double rightDocumentWidth)
            : this(
                new DocumentSegment(new DocumentPosition(left.Top), new DocumentPosition(left.Bottom)),
                new DocumentSegment(new DocumentPosition(right.Top), new DocumentPosition(right.Bottom)),
                (left.Width / leftDocumentWidth + right.Width / rightDocumentWidth) / 2)
        {
        }

        /// <summary>
        /// Linear interpolation along the segment to a given U. A segment with Length.U of 0
        /// divides by zero, giving infinity or NaN.
        /// </summary>
        public AlignedPosition InterpolateToU(double u)
        {
            var segmentFraction = (u - Start.U)/Length.U;
            return Start + segmentFraction*Length;
        }
    }
}
