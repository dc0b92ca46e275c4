/*
 * Wraps a single offset in PDF points and gives it ordering, IComparable support and value
 * equality, all decided by that one double.
 */
using System;

namespace Lornetec.PDF.Compare.ScrollAlignment
{
    /// <summary>
    /// A document position.
    /// </summary>
    public class DocumentPosition : IComparable
    {
        /// <summary>
        /// The position in PDF points.
        /// </summary>
        public readonly double PositionInPoints;

        public DocumentPosition(double positionInPoints)
        {
            PositionInPoints = positionInPoints;
        }

        /// <summary>
        /// The comparison operators read PositionInPoints from both arguments directly, so a null
        /// on either side throws NullReferenceException rather than comparing.
        /// </summary>
        public static bool operator <(DocumentPosition left, DocumentPosition right)
        {
            return left.PositionInPoints < right.PositionInPoints;
        }

        public static bool operator >(DocumentPosition left, DocumentPosition right)
        {
            return left.PositionInPoints > right.PositionInPoints;
        }

        public static bool operator <=(DocumentPosition left, DocumentPosition right)
        {
            return left.PositionInPoints <= right.PositionInPoints;
        }

        public static bool operator >=(DocumentPosition left, DocumentPosition right)
        {
            return left.PositionInPoints >= right.PositionInPoints;
        }

        public int CompareTo(object? obj)
        {
            // A null or any other type ends in InvalidOperationException, so sorting a collection
            // with null or mixed items fails rather than ordering them.
            if (obj is not DocumentPosition documentSegment)
            {
                throw new InvalidOperationException(
                    "Can only compare a DocumentPosition with another non-null DocumentPosition.");
            }
            
            return this.PositionInPoints.CompareTo(documentSegment.PositionInPoints);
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
            // The runtime types must match exactly, so a subclass instance never equals a base
            // DocumentPosition with the same point value.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((DocumentPosition) obj);
        }

        protected bool Equals(DocumentPosition other)
        {
            return PositionInPoints.Equals(other.PositionInPoints);
        }

        public override int GetHashCode()
        {
            // Agrees with Equals: the same point value gives the same hash.
            return PositionInPoints.GetHashCode();
        }

        public static bool operator ==(DocumentPosition left, DocumentPosition right)
        {
            // object.Equals handles nulls first: two nulls are equal, one null is not.
            return Equals(left, right);
        }

        public static bool operator !=(DocumentPosition left, DocumentPosition right)
        {
            return !Equals(left, right);
        }
    }
}
