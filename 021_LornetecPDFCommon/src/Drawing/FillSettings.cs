/*
 * Immutable fill description that pairs a color with a fill mode and compares by value. The typed
 * Equals, the object override, the hash and both operators all come down to matching Color and
 * FillMode, so two separately built instances with the same values count as equal.
 */
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Lornetec.PDF.Common.Drawing;

public class FillSettings : IEquatable<FillSettings>
{
    private readonly Color color;
    private readonly FillMode fillMode;

    public Color Color
    {
        get { return this.color; }
    }

    public FillMode FillMode
    {
        get { return this.fillMode; }
    }

    public FillSettings(Color color, FillMode fillMode = FillMode.Winding)
    {
        this.color = color;
        this.fillMode = fillMode;
    }

    /// <summary>
    /// None is just a null reference, so "no fill" is passed as null rather than as a sentinel
    /// object.
    /// </summary>
    public static FillSettings? None => default;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(FillSettings? other)
    {
        if (ReferenceEquals(other, default))
            return false;
        if (ReferenceEquals(this, other))
            return true;
        return this.Color.Equals(other.Color) &&
               this.FillMode == other.FillMode;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null)
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        if (obj.GetType() != this.GetType())
            return false;
        return this.Equals((FillSettings)obj);
    }

    public override int GetHashCode()
    {
        // The color hash is multiplied by 397 before the XOR so the mode does not fold straight
        // into the color's low bits; only compared fields are used, so equal instances hash
        // equally.
        return (this.Color.GetHashCode() * 397) ^ (int)this.FillMode;
    }

    public static bool operator ==(FillSettings? left, FillSettings? right)
    {
        // Static object.Equals returns true for two nulls, false when only one side is null, and
        // otherwise calls the overridden Equals.
        return Equals(left, right);
    }

    public static bool operator !=(FillSettings? left, FillSettings? right)
    {
        return !Equals(left, right);
    }
}
