using System.Numerics;

namespace Lornetec.Utilities.NetStandard.Geometry;

/// <summary>
/// An axis-aligned rectangle given by its lower and upper corners.
/// </summary>
public readonly record struct Rect<T>(T MinX, T MinY, T MaxX, T MaxY)
    where T : INumber<T>
{
    public T Width => MaxX - MinX;
    public T Height => MaxY - MinY;

    /// <summary>
    /// The overlap of the two rectangles, or null when they share no area (rectangles that only
    /// touch along an edge give null too).
    /// </summary>
    public Rect<T>? Intersect(Rect<T> other)
    {
        var minX = T.Max(MinX, other.MinX);
        var minY = T.Max(MinY, other.MinY);
        var maxX = T.Min(MaxX, other.MaxX);
        var maxY = T.Min(MaxY, other.MaxY);
        if (minX >= maxX || minY >= maxY)
        {
            return null;
        }

        return new Rect<T>(minX, minY, maxX, maxY);
    }
}
