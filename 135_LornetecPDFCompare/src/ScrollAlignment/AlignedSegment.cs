using System;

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
