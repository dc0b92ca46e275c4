/*
 * Represents an immutable 2D float vector with arithmetic operators, dot product, length and
 * distance, and value equality on X and Y. Every operation returns a new instance, and double
 * arguments are narrowed to float first.
 */
using System;
using System.Runtime.CompilerServices;

namespace Lornetec.PDF.Common.Primitives;

public class Vector : IEquatable<Vector>
{
    public readonly float X;
    public readonly float Y;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Vector(float x, float y)
    {
        X = x;
        Y = y;
    }
    
    public Vector(double x, double y)
        : this((float) x, (float) y)
    {
    }

    public float SquaredLength => X * X + Y * Y;

    /// <summary>
    /// For (3, 4), SquaredLength is 9 + 16 = 25, so Length is 5.
    /// </summary>
    public float Length => (float) Math.Sqrt(SquaredLength);
    
    /// <summary>
    /// Divides each component by Length, so (3, 4) gives (0.6, 0.8); for the zero vector, 0/0 gives
    /// NaN components rather than an exception.
    /// </summary>
    public Vector Normalized => this / Length;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector operator -(Vector vector) => new Vector(-vector.X, -vector.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector operator +(Vector left, Vector right) => new Vector(left.X + right.X, left.Y + right.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector operator -(Vector left, Vector right) => new Vector(left.X - right.X, left.Y - right.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector operator *(Vector vector, float scalar) => new Vector(scalar * vector.X, scalar * vector.Y);

    /// <summary>
    /// The scalar is narrowed to float before multiplying, so its extra double precision is lost.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector operator *(Vector vector, double scalar) => new Vector((float) scalar * vector.X, (float) scalar * vector.Y);
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector operator *(float scalar, Vector vector) => new Vector(scalar * vector.X, scalar * vector.Y);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static Vector operator /(Vector vector, float scalar) => new Vector(vector.X / scalar, vector.Y / scalar);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float Dot(Vector otherVector) => X * otherVector.X + Y * otherVector.Y;

    /// <summary>
    /// Skips the square root but orders distances the same way DistanceTo does; from (1, 1) to (4,
    /// 5), dx = 3 and dy = 4 give 25.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float SquaredDistanceTo(Vector otherVector)
    {
        var dx = otherVector.X - X;
        var dy = otherVector.Y - Y;
        return dx * dx + dy * dy;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float DistanceTo(Vector otherVector) => (float) Math.Sqrt(SquaredDistanceTo(otherVector));
    
    /// <summary>
    /// One instance serves every Zero read, and its readonly fields keep it from changing.
    /// </summary>
    private static readonly Vector _zero = new Vector(0, 0);
    
    public static Vector Zero => _zero;

    public override string ToString()
    {
        return $"Vector(x: {X}, y: {Y})";
    }

    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;

        // Requires an exact type match, so an instance of a derived type never equals a plain
        // Vector here.
        if (obj.GetType() != GetType()) return false;

        return Equals((Vector) obj);
    }

    public bool Equals(Vector other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;

        // float.Equals counts NaN as equal to NaN, unlike ==, so a vector with NaN components
        // still equals itself.
        return X.Equals(other.X)
               && Y.Equals(other.Y);
    }

    public override int GetHashCode()
    {
        unchecked {
            // unchecked makes the multiply by 397 wrap on overflow instead of throwing, even in a
            // checked build.
            return (X.GetHashCode() * 397) ^ Y.GetHashCode();
        }
    }

    public static bool operator ==(Vector left, Vector right)
    {
        return left is not null ? left.Equals(right) : right is null;
    }

    public static bool operator !=(Vector left, Vector right)
    {
        return left is not null ? !left.Equals(right) : right is not null;
    }
}
