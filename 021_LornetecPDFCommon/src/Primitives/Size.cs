using System;
using Newtonsoft.Json;

namespace Lornetec.PDF.Common.Primitives;

[Serializable]
public class Size : IEquatable<Size>
{
    public readonly float Width;
    public readonly float Height;

    [JsonConstructor]
    public Size(float width, float height)
    {
        // Width and Height are not checked here, so a negative size is possible until ToRectangle
        // validates it.
        Width = width;
        Height = height;
    }
    
    public Size(double width, double height)
        : this((float) width, (float) height)
    {
    }

    /// <summary>
    /// The rectangle is anchored at the origin. A negative width or height fails the Rectangle
    /// constructor check.
    /// </summary>
    public Rectangle ToRectangle() => Rectangle.FromCornerAndWidthHeight(0, 0, Width, Height);

    /// <summary>A4 page width in points (210 mm).</summary>
    public const float A4Width = 595.276f;

    /// <summary>A4 page height in points (297 mm).</summary>
    public const float A4Height = 841.89f;

    /// <summary>
    /// How many times smaller than A4 this size is, by the square root of the areas: 1 for A4, 2
    /// for a page half as wide and half as high (A6), 0.5 for A2.
    /// </summary>
    public double A4PageSizeRatio() => Math.Sqrt((double) A4Width * A4Height / ((double) Width * Height));

    public override string ToString()
    {
        return $"Size(width: {Width}, height: {Height})";
    }

    public override bool Equals(object obj)
    {
        return obj is Size other && Equals(other);
    }

    public bool Equals(Size other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;

        return Width.Equals(other.Width) && Height.Equals(other.Height);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // The multiplier keeps Size(a, b) and Size(b, a) from always colliding.
            return (Width.GetHashCode() * 397) ^ Height.GetHashCode();
        }
    }

    public static bool operator ==(Size left, Size right)
    {
        return left is not null ? left.Equals(right) : right is null;
    }
    public static bool operator !=(Size left, Size right)
    {
        return !(left == right);
    }
}
