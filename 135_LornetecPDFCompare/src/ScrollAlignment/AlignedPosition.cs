/*
 * Stores a pair of left and right document offsets in rotated UV coordinates, where U is left plus
 * right and V is left minus right. Moving both documents together changes only U, and shifting one
 * against the other changes only V. Positions combine with AlignedVector by subtraction and
 * addition, and compare by exact U and V values.
 */
using System;
using log4net;

namespace Lornetec.PDF.Compare.ScrollAlignment
{
    /// <summary>
    /// Document position on the left and right sides in points.
    /// </summary>
    [Serializable]
    internal sealed class AlignedPosition
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AlignedPosition));

        public readonly double U;

        public readonly double V;

        public DocumentPosition LeftDocumentPosition
        {
            // Recovers the left offset from U and V: for left 100 and right 40, U is 140 and V is
            // 60, and (140 + 60) / 2 gives 100.
            get { return new DocumentPosition((U + V)/2); }
        }

        public DocumentPosition RightDocumentPosition
        {
            // Same example: (140 - 60) / 2 gives the right offset 40.
            get { return new DocumentPosition((U - V)/2); }
        }

        public AlignedPosition(double u, double v, bool dontCheckValidity = true)
        {
            U = u;
            V = v;
        }

        /// <summary>
        /// The position where the left document is at <paramref name="left"/> and the right one at
        /// <paramref name="right"/>: the inverse of LeftDocumentPosition and RightDocumentPosition.
        /// </summary>
        public AlignedPosition(DocumentPosition left, DocumentPosition right)
            : this(left.PositionInPoints + right.PositionInPoints, left.PositionInPoints - right.PositionInPoints)
        {
        }

        public override string ToString()
        {
            return $"AlignedPosition(u: {U}, v: {V})";
        }

        /// <summary>
        /// The difference of two positions is the AlignedVector that, added back to right, gives
        /// left.
        /// </summary>
        public static AlignedVector operator -(AlignedPosition left, AlignedPosition right)
        {
            return new AlignedVector(left.U - right.U, left.V - right.V);
        }

        public static AlignedPosition operator +(AlignedPosition position, AlignedVector vector)
        {
            return new AlignedPosition(position.U + vector.U, position.V + vector.V);
        }

        public static AlignedPosition operator +(AlignedVector vector, AlignedPosition position)
        {
            return new AlignedPosition(position.U + vector.U, position.V + vector.V);
        }

        public static AlignedPosition operator -(AlignedPosition position, AlignedVector vector)
        {
            return new AlignedPosition(position.U - vector.U, position.V - vector.V);
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((AlignedPosition) obj);
        }

        private bool Equals(AlignedPosition other)
        {
            // Exact double comparison, so positions that differ only by rounding are unequal.
            return U.Equals(other.U) && V.Equals(other.V);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply by 397 wrap on overflow instead of throwing in a
                // checked build.
                return (U.GetHashCode()*397) ^ V.GetHashCode();
            }
        }

        public static bool operator ==(AlignedPosition left, AlignedPosition right)
        {
            // Resolves to object.Equals, which treats two nulls as equal and one null as unequal
            // before calling the override.
            return Equals(left, right);
        }

        public static bool operator !=(AlignedPosition left, AlignedPosition right)
        {
            return !Equals(left, right);
        }
    }
}
