/*
 * Base for a point marker tied to one page, shared by deletion and insertion marks. The
 * constructor enforces a non-negative page index and exactly two coordinates, which X and Y then
 * read by position. Subclasses supply Translate and their own ToString, while equality and hashing
 * live here.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

#nullable enable

namespace Lornetec.PDF.Compare.Changes
{
    [DataContract]
    [Serializable]
    public abstract class DelInsMark: IEquatable<DelInsMark>
    {
        [DataMember(Name = "pageIndex", IsRequired = true, Order = 0)]
        public int PageIndex { get; }
        [DataMember(Name = "point", IsRequired = true, Order = 1)]
        public IReadOnlyList<float> Point { get; }

        [IgnoreDataMember]
        public float X => Point[0];
        [IgnoreDataMember]
        public float Y => Point[1];

        protected DelInsMark(int pageIndex, float[] point)
        {
            // X and Y index Point[0] and Point[1] directly, so this check is what keeps those
            // reads in range.
            if (point.Length != 2)
            {
                throw new ArgumentException("DeletionMark coordinates needs to have exactly 2 coordinates");
            }
            if(pageIndex < 0)
            {
                throw new ArgumentException("DeletionMark's page index is required to be a non-negative number");
            }

            PageIndex = pageIndex;
            Point = point;
        }

        public override string ToString()
        {
            return $"{nameof(DelInsMark)}[{PageIndex}][{Point[0]};{Point[1]}]";
        }

        public abstract DelInsMark Translate(float x, float y);

        // custom equality:

        public virtual bool Equals(DelInsMark? other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Compares only the coordinates and the page, not the runtime type, so a DeletionMark
            // and an InsertionMark at the same spot are equal through this overload.
            return X.Equals(other.X) && Y.Equals(other.Y) && PageIndex == other.PageIndex;
        }
        public override bool Equals(object? obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Unlike the typed overload, this one requires identical runtime types. The == and !=
            // operators go through object.Equals and so follow this rule.
            if (obj.GetType() != GetType()) return false;
            return Equals((DelInsMark) obj);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // Overflow wraps inside unchecked. For example, X 0, Y 0 and page 3 give (0*397 ^
                // 0)*397 ^ 3 = 3.
                int hashCode = X.GetHashCode();
                hashCode = (hashCode*397) ^ Y.GetHashCode();
                hashCode = (hashCode*397) ^ PageIndex;
                return hashCode;
            }
        }
        public static bool operator ==(DelInsMark? left, DelInsMark? right) => Equals(left, right);
        public static bool operator !=(DelInsMark? left, DelInsMark? right) => !Equals(left, right);
    }
}
