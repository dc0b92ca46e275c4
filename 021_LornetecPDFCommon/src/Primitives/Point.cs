using System;
using System.Runtime.CompilerServices;

namespace Lornetec.PDF.Common.Primitives;

/// <summary>
/// A position on a page. Point minus Point gives the <see cref="Vector"/> between them, and a Vector
/// added to a Point moves it.
/// </summary>
[Serializable]
public class Point : IEquatable<Point>, IComparable<Point>
{
    public readonly float X;
    public readonly float Y;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Point(float x, float y)
    {
        X = x;
        Y = y;
    }

    public Point(double x, double y)
        : this((float) x, (float) y)
    {
    }

    private static readonly Point _zero = new Point(0, 0);

    public static Point Zero => _zero;

    /// <summary>
    /// A point higher on the page (smaller Y, page Y grows downward) compares greater, and on the
    /// same height the point further left does; so a descending sort (as the header/footer page
    /// state does with -1 * CompareTo) puts points in reading order, top line first.
    /// </summary>
    public int CompareTo(Point other)
    {
        if (other is null) return 1;
        var byY = other.Y.CompareTo(Y);
        return byY != 0 ? byY : other.X.CompareTo(X);
    }

    public void Deconstruct(out float x, out float y)
    {
        x = X;
        y = Y;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float SquaredDistanceTo(Point otherPoint)
    {
        var dx = otherPoint.X - X;
        var dy = otherPoint.Y - Y;
        return dx * dx + dy * dy;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float DistanceTo(Point otherPoint) => (float) Math.Sqrt(SquaredDistanceTo(otherPoint));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector operator -(Point left, Point right) => new Vector(left.X - right.X, left.Y - right.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Point operator +(Point point, Vector offset) => new Point(point.X + offset.X, point.Y + offset.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Point operator +(Vector offset, Point point) => new Point(point.X + offset.X, point.Y + offset.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Point operator -(Point point, Vector offset) => new Point(point.X - offset.X, point.Y - offset.Y);

    public override string ToString()
    {
        return $"Point(x: {X}, y: {Y})";
    }

    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;

        return Equals((Point) obj);
    }

    public bool Equals(Point other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;

        return X.Equals(other.X)
               && Y.Equals(other.Y);
    }

    public override int GetHashCode()
    {
        unchecked {
            return (X.GetHashCode() * 397) ^ Y.GetHashCode();
        }
    }

    public static bool operator ==(Point left, Point right)
    {
        return left is not null ? left.Equals(right) : right is null;
    }

    public static bool operator !=(Point left, Point right)
    {
        return left is not null ? !left.Equals(right) : right is not null;
    }
}
