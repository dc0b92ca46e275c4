using System;
using System.Drawing;

namespace Lornetec.PDF.Common.Drawing
{
    /// <summary>
    /// The stroke settings to be used by a <see cref="Path"/> when it is rendered onto a page.
    /// </summary>
    public class StrokeSettings : IEquatable<StrokeSettings>
    {
        private readonly Color _color;
        private readonly double _lineWidth;
        private readonly LineCap _cap;
        private readonly LineJoin _join;

        /// <summary>
        /// The <see cref="Color"/> of the path when stroked.
        /// </summary>
        public Color Color => _color;

        /// <summary>
        /// The width in pixels of a stroked path.
        /// </summary>
        public double LineWidth => _lineWidth;

        /// <summary>
        /// The <see cref="LineCap"/> type used at the endings of the path.
        /// </summary>
        public LineCap Cap => _cap;

        /// <summary>
        /// The <see cref="LineJoin"/> type used to link segments of a path.
        /// </summary>
        public LineJoin Join => _join;

        /// <summary>
        /// By default the stroke uses butt caps and mitre joins. The width is stored as given and
        /// is not range-checked.
        /// </summary>
        public StrokeSettings(Color color, double lineWidth, LineCap cap = LineCap.Butt, LineJoin join = LineJoin.Miter)
        {
            _color = color;
            _lineWidth = lineWidth;
            _cap = cap;
            _join = join;
        }

        /// <summary>
        /// A missing stroke is represented by null. Code that reads a path's stroke should test for
        /// null, or compare with None using ==, which handles null.
        /// </summary>
        public static StrokeSettings None => null;

        public bool Equals(StrokeSettings other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality here compares colour, line width, cap and join, and GetHashCode hashes
            // colour, cap and join, a subset of those fields.
            return Color.Equals(other.Color) && LineWidth.Equals(other.LineWidth) && Cap == other.Cap && Join == other.Join;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type check keeps equality symmetric if a subclass of StrokeSettings is ever
            // compared with a base instance.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((StrokeSettings) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked multiplication by 397 wraps on overflow. Casting the enums to int
                // folds each member's underlying value into the hash.
                var hashCode = Color.GetHashCode();
                hashCode = (hashCode * 397) ^ (int) Cap;
                hashCode = (hashCode * 397) ^ (int) Join;
                return hashCode;
            }
        }

        /// <summary>
        /// This routes through object.Equals, so two null settings are equal and a null is never
        /// equal to a non-null instance.
        /// </summary>
        public static bool operator ==(StrokeSettings left, StrokeSettings right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(StrokeSettings left, StrokeSettings right)
        {
            return !Equals(left, right);
        }
    }
}
