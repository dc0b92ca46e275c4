/*
 * Models one piece of a drawn path as an immutable pair of endpoints, specialised into a straight
 * Line or a cubic Bezier that also holds two control points. Transforming or translating a segment
 * never changes it; each call builds a new segment from the mapped points. The public TransformBy
 * and TranslateBy on the base forward to abstract Internal hooks, which each subtype routes to its
 * own same-named method. A caller holding a Segment therefore gets the right subtype back, while a
 * caller holding a Line or Bezier gets that type statically. Equality is by value: the exact
 * runtime type plus the endpoints, and for Bezier also both control points.
 */
using System;
using Lornetec.PDF.Common.Primitives;
using System.Runtime.CompilerServices;

namespace Lornetec.PDF.Common.Drawing
{
    /// <summary>
    /// Represents a single line or bezier segment produced when drawing a path.
    /// </summary>
    public abstract class Segment : IEquatable<Segment>
    {
        /// <summary>
        /// Readonly and assigned only in the constructor, so a segment's equality and hash cannot
        /// change after it is built.
        /// </summary>
        private readonly Point _start;
        private readonly Point _end;

        /// <summary>
        /// The start of this segment (either the path start or the <see cref="Bezier.EndControlPoint"/> of the previous segment).
        /// </summary>
        /// <value>The start point.</value>
        public Point Start => _start;

        /// <summary>
        /// The end of this segment (either the path end or the <see cref="Bezier.StartControlPoint"/> of the next segment).
        /// </summary>
        /// <value>The end point.</value>
        public Point End => _end;

        /// <summary>
        /// Private, so any class deriving from Segment must be declared inside it, as Line and
        /// Bezier are.
        /// </summary>
        private Segment(Point start, Point end)
        {
            _start = start;
            _end = end;
        }

        /// <summary>
        /// Non-virtual entry point whose work happens in TransformByInternal; Line and Bezier
        /// override that hook to call their own hiding TransformBy, so the result keeps the
        /// receiver's concrete type.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Segment TransformBy(AffineTransform transform)
        {
            return TransformByInternal(transform);
        }

        /// <summary>
        /// Each override returns a new segment of its own type and leaves the receiver untouched.
        /// </summary>
        protected abstract Segment TransformByInternal(AffineTransform transform);
        protected abstract Segment TranslateByInternal(Vector offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Segment TranslateBy(Vector offset)
        {
            return TranslateByInternal(offset);
        }

        /// <summary>
        /// Written as transform * segment; the segment is dereferenced, so a null segment throws
        /// NullReferenceException.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Segment operator *(AffineTransform transform, Segment segment)
        {
            return segment.TransformBy(transform);
        }

        /// <summary>
        /// Translation accepts the vector on either side, and both operators give the same result.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Segment operator +(Vector offset, Segment segment)
        {
            return segment.TranslateBy(offset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Segment operator +(Segment segment, Vector offset)
        {
            return segment.TranslateBy(offset);
        }

        /// <summary>
        /// Represents a straight segment between two points.
        /// </summary>
        public sealed class Line : Segment
        {
            /// <summary>
            /// Accepts any two points, including equal ones. A zero-length line counts as both
            /// horizontal and vertical under the 0.001 tolerance below. For example, start (2, 3)
            /// and end (2, 3.0005) differ by 0.0005 in Y, so IsHorizontal is true.
            /// </summary>
            public Line(Point start, Point end) : base(start, end)
            {
            }

            /// <summary>
            /// Returns true if this is a horizontal line in the X direction.
            /// </summary>
            public bool IsHorizontal => Math.Abs(Start.Y - End.Y) < 0.001f;

            /// <summary>
            /// Returns true if this is a vertical line in the Y direction.
            /// </summary>
            public bool IsVertical => Math.Abs(Start.X - End.X) < 0.001f;

            /// <summary>
            /// Hides Segment.TransformBy so a Line-typed caller gets a Line without a cast; each
            /// endpoint is mapped independently.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public new Line TransformBy(AffineTransform transform)
            {
                return new Line(transform * Start, transform * End);
            }

            /// <summary>
            /// Shifts both endpoints by the same offset, so length and direction are kept; for
            /// example, (0,0)-(4,0) plus (1,2) gives (1,2)-(5,2).
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public new Line TranslateBy(Vector offset)
            {
                return new Line(offset + Start, offset + End);
            }

            /// <summary>
            /// Reached through the base TransformBy and forwards to the hiding method above, so
            /// both routes give the same Line.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            protected sealed override Segment TransformByInternal(AffineTransform transform)
            {
                return TransformBy(transform);
            }

            /// <summary>
            /// Builds the Line directly rather than calling TranslateBy, with the same result.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            protected sealed override Segment TranslateByInternal(Vector offset)
            {
                return new Line(offset + Start, offset + End);
            }

            /// <summary>
            /// Chosen over the Segment operators when the operand is statically a Line, so the
            /// result stays typed as Line.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static Line operator *(AffineTransform transform, Line line)
            {
                return line.TransformBy(transform);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static Line operator +(Vector offset, Line line)
            {
                return line.TranslateBy(offset);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static Line operator +(Line line, Vector offset)
            {
                return line.TranslateBy(offset);
            }
        }

        /// <summary>
        /// Represents a cubic Bezier segment between two points, with two control points.
        /// </summary>
        /// <remarks>
        /// There is no support for quadratic Beziers, which have only one control point, since they're rarely used in
        /// documents and can be approximated reasonably well with cubic Beziers.
        /// </remarks>
        public sealed class Bezier : Segment
        {
            /// <summary>
            /// Stored beside the inherited endpoints; all four points take part in transforms,
            /// equality and hashing.
            /// </summary>
            private readonly Point _startControlPoint;
            private readonly Point _endControlPoint;

            /// <summary>
            /// Arguments follow the curve: start, first control, second control, end. Swapping the
            /// middle two gives a different curve that does not compare equal.
            /// </summary>
            public Bezier(Point start, Point startControlPoint, Point endControlPoint, Point end) : base(start, end)
            {
                _startControlPoint = startControlPoint;
                _endControlPoint = endControlPoint;
            }

            /// <summary>
            /// The first control point that dictates the shape of this Bezier in the interpolation equations.
            /// </summary>
            /// <value>The first control point.</value>
            public Point StartControlPoint => _startControlPoint;

            /// <summary>
            /// The second control point that dictates the shape of this Bezier in the interpolation equations.
            /// </summary>
            /// <value>The second control point.</value>
            public Point EndControlPoint => _endControlPoint;

            /// <summary>
            /// Maps all four points, which gives the image of the curve, because an affine map of a
            /// cubic Bezier equals the Bezier of the mapped points.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public new Bezier TransformBy(AffineTransform transform)
            {
                return new Bezier(transform * Start, transform * StartControlPoint, transform * EndControlPoint,
                    transform * End);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public new Bezier TranslateBy(Vector offset)
            {
                return new Bezier(offset + Start, offset + StartControlPoint, offset + EndControlPoint, offset + End);
            }

            /// <summary>
            /// Routes base-typed calls to the hiding Bezier methods above.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            protected sealed override Segment TransformByInternal(AffineTransform transform)
            {
                return TransformBy(transform);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            protected sealed override Segment TranslateByInternal(Vector offset)
            {
                return TranslateBy(offset);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static Bezier operator *(AffineTransform transform, Bezier bezier)
            {
                return bezier.TransformBy(transform);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static Bezier operator +(Vector offset, Bezier bezier)
            {
                return bezier.TranslateBy(offset);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static Bezier operator +(Bezier bezier, Vector offset)
            {
                return bezier.TranslateBy(offset);
            }

            /// <summary>
            /// Overrides the base comparison so that any non-Bezier, including a Line with the same
            /// endpoints, gives false. A Line compared with a Bezier also gives false through the
            /// base type check, so the two never compare equal from either side.
            /// </summary>
            public override bool Equals(Segment other)
            {
                var bezier = other as Bezier;
                if (bezier is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, bezier))
                {
                    return true;
                }

                return CheckEquality(bezier);
            }

            /// <summary>
            /// Picked when the argument is statically a Bezier; it skips the cast and shares the
            /// same field comparison.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Equals(Bezier other)
            {
                if (other is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                return CheckEquality(other);
            }

            /// <summary>
            /// Delegates to Point.Equals for each of the four points, so none of them is skipped.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private bool CheckEquality(Bezier s)
            {
                return Start.Equals(s.Start) && End.Equals(s.End) && StartControlPoint.Equals(s.StartControlPoint) &&
                       EndControlPoint.Equals(s.EndControlPoint);
            }

            /// <summary>
            /// Replaces the base hash so that both control points are mixed in, keeping the hash in
            /// line with CheckEquality. Unchecked lets the multiply wrap on overflow instead of
            /// throwing.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = Start.GetHashCode();
                    hashCode = (hashCode * 397) ^ End.GetHashCode();
                    hashCode = (hashCode * 397) ^ StartControlPoint.GetHashCode();
                    hashCode = (hashCode * 397) ^ EndControlPoint.GetHashCode();
                    return hashCode;
                }
            }
        }

        /// <summary>
        /// Exact runtime types must match before the cast, so an object of another type returns
        /// false rather than throwing. The call then dispatches virtually, reaching Bezier's
        /// override when this is a Bezier.
        /// </summary>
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

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((Segment) obj);
        }

        /// <summary>
        /// Used directly by Line, which has no override. It checks the exact type, then the start,
        /// then the end, so two Lines with the same points in swapped order are not equal.
        /// </summary>
        public virtual bool Equals(Segment other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            if (!Start.Equals(other.Start))
            {
                return false;
            }

            return End.Equals(other.End);
        }

        /// <summary>
        /// Hashes only the endpoints, in order, matching what the base Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = Start.GetHashCode();
                hashCode = (hashCode * 397) ^ End.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Static object.Equals returns true for two nulls and false when only one side is null.
        /// Otherwise it calls the virtual Equals(object), so == compares values rather than
        /// references.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(Segment left, Segment right)
        {
            return Equals(left, right);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(Segment left, Segment right)
        {
            return !Equals(left, right);
        }
    }
}
