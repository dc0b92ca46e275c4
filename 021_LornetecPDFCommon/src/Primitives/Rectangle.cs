using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Newtonsoft.Json;

namespace Lornetec.PDF.Common.Primitives;

/// <summary>
/// Page coordinates grow downward: Top is the smaller Y and Bottom the larger, so Height is Bottom
/// minus Top.
/// </summary>
[Serializable]
public class Rectangle : IEquatable<Rectangle>
{
    public readonly float Left;
    public readonly float Right;
    public readonly float Top;
    public readonly float Bottom;

    public float Width => Right - Left;
    public float Height => Bottom - Top;
    /// <summary>
    /// A rectangle built with ignoreSanityChecks can have a negative width or height, and then Area
    /// can come out negative.
    /// </summary>
    public float Area => (Right - Left) * (Bottom - Top);

    public Point TopLeftCorner => new Point(Left, Top);
    public Point TopRightCorner => new Point(Right, Top);
    public Point BottomLeftCorner => new Point(Left, Bottom);
    public Point BottomLeft => BottomLeftCorner;
    public Point BottomRightCorner => new Point(Right, Bottom);

    /// <summary>
    /// The corners run clockwise from the top left, which is the order a closed outline needs.
    /// </summary>
    public Point[] Corners => new[] { TopLeftCorner, TopRightCorner, BottomRightCorner, BottomLeftCorner };

    public Point Center => new Point(0.5 * (Left + Right), 0.5 * (Top + Bottom));

    public Size Size => new Size(Width, Height);

    /// <summary>
    /// The doubles are narrowed to float before storage, so precision beyond float is lost here.
    /// </summary>
    public Rectangle(double left, double right, double top, double bottom, bool ignoreSanityChecks = false)
        : this((float) left, (float) right, (float) top, (float) bottom, ignoreSanityChecks)
    {
    }

    [JsonConstructor]
    public Rectangle(float left, float right, float top, float bottom, bool ignoreSanityChecks = false)
    {
        Left = left;
        Right = right;
        Top = top;
        Bottom = bottom;

        // The check rejects Right < Left or Bottom < Top; an empty zero-width or zero-height
        // rectangle still passes.
        if (!ignoreSanityChecks)
        {
            Assert.That(Width >= 0 && Height >= 0, "Invalid Rectangle was created.");
        }
    }
    
    /// <summary>
    /// The out order is left, bottom, right, top, not the constructor's left, right, top, bottom.
    /// Positional deconstruction must follow this order, or values land in the wrong variables.
    /// </summary>
    public void Deconstruct(out float left, out float bottom, out float right, out float top)
    {
        left = Left;
        bottom = Bottom;
        right = Right;
        top = Top;
    }

    #region Factory methods for creating Rectangles - this avoids double having conversion errors

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Rectangle FromEdges(float left, float right, float top, float bottom, bool ignoreSanityChecks = false)
    {
        return new Rectangle(left, right, top, bottom, ignoreSanityChecks);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Rectangle FromEdges(double left, double right, double top, double bottom,
        bool ignoreSanityChecks = false)
    {
        return new Rectangle(left, right, top, bottom, ignoreSanityChecks);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Rectangle FromCornerAndWidthHeight(float left, float top, float width, float height)
    {
        return new Rectangle(left, left + width, top, top + height);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Rectangle FromCornerAndWidthHeight(double left, double top, double width, double height)
    {
        return new Rectangle(left, left + width, top, top + height);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Rectangle FromCenterAndWidthHeight(Point center, float width, float height)
    {
        // Half widths are taken in double so the edges are narrowed to float only once. For
        // example, center (10, 20) with width 4 and height 6 gives edges 8, 12, 17, 23.
        return new Rectangle(
            center.X - width / 2d,
            center.X + width / 2d,
            center.Y - height / 2d,
            center.Y + height / 2d);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Rectangle FromCorners(Point firstCorner, Point secondCorner)
    {
        // Min and max sort the coordinates, so the two corners can be any opposite pair, given in
        // either order.
        return FromEdges(
            Math.Min(firstCorner.X, secondCorner.X),
            Math.Max(firstCorner.X, secondCorner.X),
            Math.Min(firstCorner.Y, secondCorner.Y),
            Math.Max(firstCorner.Y, secondCorner.Y));
    }

    #endregion
    
    #region Bounding rectangles

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Rectangle BoundingRectangle(Rectangle firstRectangle, Rectangle secondRectangle)
    {
        return new Rectangle(
            Math.Min(firstRectangle.Left, secondRectangle.Left),
            Math.Max(firstRectangle.Right, secondRectangle.Right),
            Math.Min(firstRectangle.Top, secondRectangle.Top),
            Math.Max(firstRectangle.Bottom, secondRectangle.Bottom));
    }

    public static Rectangle BoundingRectangle(params Rectangle[] rectangles)
    {
        return BoundingRectangle((IEnumerable<Rectangle>) rectangles);
    }

    /// <summary>
    /// The infinities are the identities for min and max, so the first rectangle always replaces
    /// them.
    /// </summary>
    public static Rectangle BoundingRectangle(IEnumerable<Rectangle> rectangles)
    {
        float left = float.PositiveInfinity;
        float top = float.PositiveInfinity;
        float right = float.NegativeInfinity;
        float bottom = float.NegativeInfinity;

        foreach (var rect in rectangles)
        {
            if (rect.Left < left) left = rect.Left;
            if (rect.Right > right) right = rect.Right;
            if (rect.Top < top) top = rect.Top;
            if (rect.Bottom > bottom) bottom = rect.Bottom;
        }

        // Left can stay above Right only when no rectangle was seen, because each real rectangle
        // has Left <= Right.
        if (left > right)
        {
            throw new ArgumentException("Rectangles enumerable was empty.", nameof(rectangles));
        }

        return new Rectangle(left, right, top, bottom);
    }

    public static Rectangle BoundingRectangle(params Point[] points)
    {
        return BoundingRectangle((IEnumerable<Point>) points);
    }

    /// <summary>
    /// A single point gives a zero-size rectangle, which still passes the constructor check.
    /// </summary>
    public static Rectangle BoundingRectangle(IEnumerable<Point> points)
    {
        float left = float.PositiveInfinity;
        float top = float.PositiveInfinity;
        float right = float.NegativeInfinity;
        float bottom = float.NegativeInfinity;

        foreach (var point in points)
        {
            if (point.X < left) left = point.X;
            if (point.X > right) right = point.X;
            if (point.Y < top) top = point.Y;
            if (point.Y > bottom) bottom = point.Y;
        }

        if (left > right)
        {
            throw new ArgumentException("Rectangles enumerable was empty.", nameof(points));
        }

        return new Rectangle(left, right, top, bottom);
    }

    /// <summary>
    /// This class accumulates edges one element at a time, so no collection has to be built first.
    /// It implements IEnumerable only so that collection initializer syntax can call Add.
    /// </summary>
    public class BoundingRectangleFinder : IEnumerable
    {
        float _left;
        float _right;
        float _top;
        float _bottom;

        public BoundingRectangleFinder()
        {
            _left = float.PositiveInfinity;
            _right = float.NegativeInfinity;
            _top = float.PositiveInfinity;
            _bottom = float.NegativeInfinity;
        }

        public BoundingRectangleFinder(IEnumerable<Rectangle> rectangles)
        {
            _left = float.PositiveInfinity;
            _right = float.NegativeInfinity;
            _top = float.PositiveInfinity;
            _bottom = float.NegativeInfinity;

            Add(rectangles);
        }

        public BoundingRectangleFinder(IEnumerable<Point> points)
        {
            _left = float.PositiveInfinity;
            _right = float.NegativeInfinity;
            _top = float.PositiveInfinity;
            _bottom = float.NegativeInfinity;

            Add(points);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Add(Rectangle rectangle)
        {
            if (rectangle == null)
            {
                throw new ArgumentNullException(nameof(rectangle));
            }

            if (rectangle.Left < _left) _left = rectangle.Left;
            if (rectangle.Right > _right) _right = rectangle.Right;
            if (rectangle.Top < _top) _top = rectangle.Top;
            if (rectangle.Bottom > _bottom) _bottom = rectangle.Bottom;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Add(Point point)
        {
            if (point.X < _left) _left = point.X;
            if (point.X > _right) _right = point.X;
            if (point.Y < _top) _top = point.Y;
            if (point.Y > _bottom) _bottom = point.Y;
        }

        public void Add(IEnumerable<Rectangle> rectangles)
        {
            foreach (var rectangle in rectangles)
            {
                Add(rectangle);
            }
        }

        public void Add(IEnumerable<Point> points)
        {
            foreach (var point in points)
            {
                Add(point);
            }
        }

        public Rectangle BoundingRectangle
        {
            get
            {
                // The edges are still infinite until something is added, so an empty finder throws
                // here instead of returning an infinite rectangle.
                if (_left > _right || _top > _bottom)
                {
                    throw new InvalidOperationException(
                        "Cannot compute a bounding rectangle for an empty set of elements.");
                }

                return new Rectangle(_left, _right, _top, _bottom);
            }
        }

        /// <summary>
        /// Enumerating the finder always throws.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            throw new NotImplementedException("IEnumerable is only implemented for collection initializer syntax.");
        }
    }

    #endregion

    #region Rectangle intersections
    
    /// <summary>
    /// Disjoint inputs make Left &gt; Right here, and the constructor check then fails. Intersect
    /// returns null for that case instead.
    /// </summary>
    public static Rectangle Intersection(Rectangle first, Rectangle second)
    {
        return new Rectangle(
            Math.Max(first.Left, second.Left),
            Math.Min(first.Right, second.Right),
            Math.Max(first.Top, second.Top),
            Math.Min(first.Bottom, second.Bottom));
    }

    /// <summary>
    /// Returns the horizontal width of overlap between this rectangle and the other rectangle.
    /// If there is no overlap, the resulting width will be zero.
    /// </summary>
    /// <param name="other">Input rectangle to find horizontal overlap, with this rectangle.</param>
    /// <returns>Horizontal width of overlap; can be zero.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float HorizontalOverlap(Rectangle other)
    {
        // Only the left and right values are used, and they are taken by the Deconstruct order:
        // left, bottom, right, top.
        other.Deconstruct(out var otherLeft, out _, out var otherRight, out _);

        return Math.Max(0, Math.Min(Right, otherRight) - Math.Max(Left, otherLeft));
    }

    /// <summary>
    /// Returns the horizontal overlap ratio between this rectangle and the other rectangle.
    /// If this rectangle and the other rectangle do not horizontally overlap at all, then
    /// the ratio will be zero (0.0). If both rectangles exactly horizontally overlap, then
    /// the ratio will be unity (1.0). Otherwise the ratio will be between these two extremes.
    ///
    /// This will be defined as the ratio of the amount of horizontal overlapping distance
    /// between the two rectangles to the horizontal width of either the larger or the smaller
    /// of the two rectangles. By default, the horizontal width of the smaller
    /// rectangle will be used to compute the ratio.
    /// </summary>
    /// <param name="other">Input rectangle to find horizontal overlapping ratio, with this rectangle.</param>
    /// <param name="relativeTo">Whether the ratio is relative to the larger or the smaller width.</param>
    /// <returns>Ratio of horizontal overlapping distance between two rectangles (between 0.0 and 1.0).</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float HorizontalOverlapRatio(Rectangle other, RelativeTo relativeTo = RelativeTo.SmallerEdge)
    {
        var widthToUse = relativeTo switch
        {
            RelativeTo.LargerEdge => Math.Max(Width, other.Width),
            RelativeTo.SmallerEdge => Math.Min(Width, other.Width),
            _ => throw new ArgumentOutOfRangeException(nameof(relativeTo), relativeTo, null)
        };

        // A zero width would divide by zero. The ratio is instead 1 if the spans touch or overlap,
        // and 0 otherwise.
        if (widthToUse == 0)
        {
            return Math.Max(Left, other.Left) <= Math.Min(Right, other.Right) ? 1 : 0;
        }

        return HorizontalOverlap(other) / widthToUse;
    }

    /// <summary>
    /// Returns the vertical height of overlap between this rectangle and the other rectangle.
    /// If there is no overlap, the resulting height will be zero.
    /// </summary>
    /// <param name="other">Input rectangle to find vertical overlap, with this rectangle.</param>
    /// <returns>Vertical height of overlap; can be zero.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float VerticalOverlap(Rectangle other)
    {
        // The second out parameter is bottom and the fourth is top, by the Deconstruct order.
        other.Deconstruct(out _, out var otherBottom, out _, out var otherTop);

        return Math.Max(0, Math.Min(Bottom, otherBottom) - Math.Max(Top, otherTop));
    }

    /// <summary>
    /// Returns the vertical overlap ratio between this rectangle and the other rectangle.
    /// If this rectangle and the other rectangle do not vertically overlap at all, then
    /// the ratio will be zero (0.0). If both rectangles exactly vertically overlap, then
    /// the ratio will be unity (1.0). Otherwise the ratio will be between these two extremes.
    ///
    /// This will be defined as the ratio of the amount of vertical overlapping distance
    /// between the two rectangles to the vertical height of either the larger or the smaller
    /// of the two rectangles. By default, the vertical height of the smaller
    /// rectangle will be used to compute the ratio.
    /// </summary>
    /// <param name="other">Input rectangle to find vertical overlapping ratio, with this rectangle.</param>
    /// <param name="relativeTo">Whether the ratio is relative to the larger or the smaller height.</param>
    /// <returns>Ratio of vertical overlapping distance between two rectangles (between 0.0 and 1.0).</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float VerticalOverlapRatio(Rectangle other, RelativeTo relativeTo = RelativeTo.SmallerEdge)
    {
        float heightToUse = relativeTo switch
        {
            RelativeTo.LargerEdge => Math.Max(Height, other.Height),
            RelativeTo.SmallerEdge => Math.Min(Height, other.Height),
            _ => throw new ArgumentOutOfRangeException(nameof(relativeTo), relativeTo, null)
        };

        // A zero height would divide by zero. The ratio is instead 1 if the spans touch or
        // overlap, and 0 otherwise.
        if (heightToUse == 0)
        {
            return Math.Max(Top, other.Top) <= Math.Min(Bottom, other.Bottom) ? 1 : 0;
        }

        return VerticalOverlap(other) / heightToUse;
    }

    /// <summary>
    /// Checks if this rectangle intersects the other rectangle.
    ///
    /// Note: This implementation does NOT consider a shared line or edge an intersection. Use one of the other overlap methods for a less restrictive check.
    /// </summary>
    /// <param name="otherRectangle">Other rectangle to check.</param>
    /// <returns>True if this rectangle and the other rectangle intersect with one another by more than just a shared edge or corner.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Intersects(Rectangle otherRectangle)
    {
        return Left < otherRectangle.Right &&
               Right > otherRectangle.Left &&
               Top < otherRectangle.Bottom &&
               Bottom > otherRectangle.Top;
    }

    /// <summary>
    /// Finds the intersection between this rectangle and the other rectangle. This intersection
    /// will be another rectangle enclosed by both of them. If no intersection rectangle exists,
    /// then the resulting rectangle will be null.
    /// </summary>
    /// <param name="otherRectangle">Other rectangle to intersect.</param>
    /// <returns>The intersection rectangle between this rectangle and the other rectangle. Null if there is no intersection.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Rectangle Intersect(Rectangle otherRectangle)
    {
        var left = Math.Max(this.Left, otherRectangle.Left);
        var right = Math.Min(this.Right, otherRectangle.Right);
        // Using >= means a shared edge counts as no intersection, which matches Intersects, so
        // only a positive area is returned.
        if (left >= right) return null;

        var top = Math.Max(this.Top, otherRectangle.Top);
        var bottom = Math.Min(this.Bottom, otherRectangle.Bottom);
        if (top >= bottom) return null;

        return FromEdges(left, right, top, bottom);
    }

    /// <summary>
    /// Computes the intersection area between this rectangle and the other rectangle. If
    /// they do not intersect, the area will be zero (0.0).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float IntersectionArea(Rectangle otherRectangle)
    {
        return Intersect(otherRectangle)?.Area ?? 0f;
    }
    
    public Rectangle ClipWithin(Rectangle bounds) => Rectangle.Intersection(this, bounds);

    #endregion
    
    #region Containment and distances with other rectangles
    
    /// <summary>
    /// Checks if this rectangle contains the content specified by the other rectangle.
    /// </summary>
    /// <param name="otherRectangle">Other rectangle to check if it fits inside of this rectangle.</param>
    /// <param name="epsilon">Floating point error buffer.</param>
    /// <returns>True if this rectangle fits the other completely. Note that a shared edge is also considered fitting within the rectangle.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool ContainsRectangle(Rectangle otherRectangle, float epsilon = 0.001f)
    {
        // Epsilon loosens every edge, so a rectangle up to epsilon outside on each side still
        // counts as contained.
        return Left <= otherRectangle.Left + epsilon &&
               Right + epsilon >= otherRectangle.Right &&
               Top <= otherRectangle.Top + epsilon &&
               Bottom + epsilon >= otherRectangle.Bottom;
    }

    /// <summary>
    /// Checks if this rectangle contains the point specified.
    /// </summary>
    /// <param name="point">Other point to fit within this rectangle.</param>
    /// <returns>True if this rectangle contains the point.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool ContainsPoint(Point point, float epsilon = 0.001f)
    {
        return Left <= point.X + epsilon
               && Right + epsilon >= point.X
               && Top <= point.Y + epsilon
               && Bottom + epsilon >= point.Y;
    }

    /// <summary>
    /// Computes the horizontal distance to the other rectangle, regardless of which side
    /// of this rectangle the other rectangle lies on. Zero if they overlap horizontally.
    /// </summary>
    /// <param name="rectangle">Other rectangle to measure this rectangle's horizontal distance with.</param>
    /// <returns>Horizontal distance to the other rectangle (non-negative).</returns>
    public float HorizontalDistanceTo(Rectangle rectangle)
    {
        // The rectangle that starts further left decides which gap is measured. An overlap gives a
        // negative gap, which is clamped to 0.
        if (Left < rectangle.Left)
        {
            return Math.Max(rectangle.Left - Right, 0);
        }
        else
        {
            return Math.Max(Left - rectangle.Right, 0);
        }
    }

    /// <summary>
    /// Computes the vertical distance to the other rectangle, regardless of which side
    /// of this rectangle the other rectangle lies on. Zero if they overlap vertically.
    /// </summary>
    /// <param name="rectangle">Other rectangle to measure this rectangle's vertical distance with.</param>
    /// <returns>Vertical distance to the other rectangle (non-negative).</returns>
    public float VerticalDistanceTo(Rectangle rectangle)
    {
        // Same rule on the vertical axis: the one that starts higher decides the gap, and an
        // overlap is clamped to 0.
        if (Top < rectangle.Top)
        {
            return Math.Max(rectangle.Top - Bottom, 0);
        }
        else
        {
            return Math.Max(Top - rectangle.Bottom, 0);
        }
    }

    /// <summary>
    /// Checks if this rectangle approximately equals the other rectangle within the given
    /// error epsilon.
    /// </summary>
    /// <param name="otherRectangle">Other rectangle to check and see if these rectangles are close.</param>
    /// <param name="epsilon">Maximum error of each edge.</param>
    /// <returns>True if both rectangles approximately equal each other within the given error epsilon.</returns>
    public bool ApproximatelyEquals(Rectangle otherRectangle, float epsilon = 0.1f)
    {
        if (otherRectangle == null) return false;

        // The comparison is strict, so an edge that differs by exactly epsilon fails.
        return Math.Abs(Bottom - otherRectangle.Bottom) < epsilon
               && Math.Abs(Right - otherRectangle.Right) < epsilon
               && Math.Abs(Left - otherRectangle.Left) < epsilon
               && Math.Abs(Top - otherRectangle.Top) < epsilon;
    }
    
    #endregion
    
    #region Transformations
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Rectangle TranslateBy(Primitives.Vector vector) =>
        new Rectangle(Left + vector.X, Right + vector.X, Top + vector.Y, Bottom + vector.Y);

    /// <summary>
    /// This computes the bounding box of the transformed rectangle. Each matrix term is ordered
    /// separately so that negative scales or flips still give Left &lt;= Right. With a rotation it
    /// is the box of the transformed corners, not the rotated shape.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Rectangle TransformBy(AffineTransform transform)
    {
        // Left and Right feed the M11 and M21 terms, while Top and Bottom feed the M12 and M22
        // terms.
        var m11Left = transform.M11 * Left;
        var m21Left = transform.M21 * Left;
        var m11Right = transform.M11 * Right;
        var m21Right = transform.M21 * Right;
        var m12Top = transform.M12 * Top;
        var m22Top = transform.M22 * Top;
        var m12Bottom = transform.M12 * Bottom;
        var m22Bottom = transform.M22 * Bottom;

        if (m11Left > m11Right) (m11Left, m11Right) = (m11Right, m11Left);
        if (m21Left > m21Right) (m21Left, m21Right) = (m21Right, m21Left);

        if (m12Top > m12Bottom) (m12Top, m12Bottom) = (m12Bottom, m12Top);
        if (m22Top > m22Bottom) (m22Top, m22Bottom) = (m22Bottom, m22Top);

        return new Rectangle(
            m11Left + m12Top + transform.OffsetX,
            m11Right + m12Bottom + transform.OffsetX,
            m21Left + m22Top + transform.OffsetY,
            m21Right + m22Bottom + transform.OffsetY);
    }
    
    #endregion

    #region Expansion or contraction

    /// <summary>
    /// A negative value shrinks the rectangle. Shrinking past its own size fails the constructor
    /// check.
    /// </summary>
    public Rectangle Expand(float pixels) => FromEdges(
        Left - pixels,
        Right + pixels,
        Top - pixels,
        Bottom + pixels);


    public Rectangle ExpandVertical(float pixels) => FromEdges(
        Left,
        Right,
        Top - pixels,
        Bottom + pixels);

    #endregion

    #region Operators

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Rectangle operator +(Rectangle rectangle, Primitives.Vector vector) =>
        new Rectangle(rectangle.Left + vector.X, rectangle.Right + vector.X, rectangle.Top + vector.Y, rectangle.Bottom + vector.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Rectangle operator +(Primitives.Vector vector, Rectangle rectangle) =>
        new Rectangle(rectangle.Left + vector.X, rectangle.Right + vector.X, rectangle.Top + vector.Y, rectangle.Bottom + vector.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Rectangle operator -(Rectangle rectangle, Primitives.Vector vector) =>
        new Rectangle(rectangle.Left - vector.X, rectangle.Right - vector.X, rectangle.Top - vector.Y, rectangle.Bottom - vector.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Rectangle operator *(AffineTransform transform, Rectangle rectangle) => rectangle.TransformBy(transform);

    #endregion

    #region Implementation details

    public override string ToString()
    {
        return $"Rectangle(Left = {Left}, Top = {Top}, Width = {Width}, Height = {Height})";
    }
    
    // Returns a new System.ValueTuple
    public (float Left, float Right, float Top, float Bottom) ToTuple()
    {
        return new(Left, Right, Top, Bottom);
    }

    /// <summary>
    /// The exact type check keeps a derived type from equalling a base instance, which keeps
    /// equality symmetric.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;

        if (obj.GetType() != GetType()) return false;

        return Equals((Rectangle) obj);
    }

    public bool Equals(Rectangle other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;

        // Equality is exact float comparison; use ApproximatelyEquals for tolerance.
        return Left.Equals(other.Left)
               && Right.Equals(other.Right)
               && Top.Equals(other.Top)
               && Bottom.Equals(other.Bottom);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Multiplying by 397 and XOR-ing mixes the four edges so that swapped edges rarely
            // collide. The unchecked block lets the multiplication overflow silently.
            var hashCode = Left.GetHashCode();
            hashCode = (hashCode * 397) ^ Right.GetHashCode();
            hashCode = (hashCode * 397) ^ Top.GetHashCode();
            hashCode = (hashCode * 397) ^ Bottom.GetHashCode();
            return hashCode;
        }
    }

    public static bool operator ==(Rectangle left, Rectangle right)
    {
        return left is not null ? left.Equals(right) : right is null;
    }

    public static bool operator !=(Rectangle left, Rectangle right)
    {
        return left is not null ? !left.Equals(right) : right is not null;
    }

    #endregion
}
