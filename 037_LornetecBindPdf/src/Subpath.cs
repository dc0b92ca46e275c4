/*
 * Pairs a stroke's points and closed flag with the span of ops it covers, and gives an
 * axis-aligned box whose min/max fold and overlap test gate the costlier clipping.
 */
namespace Lornetec.Bind.Pdf;

using Clipper2Lib;

/// <summary>A path a stroke lies along, or an open piece of one being rewritten around a hole.</summary>
internal sealed record Subpath(PathD Points, bool Closed, int FirstOp, int LastOp);

internal readonly record struct Box(double X0, double Y0, double X1, double Y1)
{
    public static Box Of(IEnumerable<PointD> points)
    {
        var x0 = double.MaxValue; var y0 = double.MaxValue;
        var x1 = double.MinValue; var y1 = double.MinValue;
        foreach (var p in points)
        {
            x0 = Math.Min(x0, p.x); y0 = Math.Min(y0, p.y);
            x1 = Math.Max(x1, p.x); y1 = Math.Max(y1, p.y);
        }

        // With no points the minimum stays above the maximum, so empty input returns the default
        // box.
        return x0 > x1 ? default : new Box(x0, y0, x1, y1);
    }

    public Box Intersect(Box o) => new(
        Math.Max(X0, o.X0), Math.Max(Y0, o.Y0), Math.Min(X1, o.X1), Math.Min(Y1, o.Y1));

    /// <summary>
    /// Comparisons are strict, so boxes sharing only an edge or corner do not count as overlapping.
    /// </summary>
    public bool Intersects(Box o) =>
        X0 < o.X1 && o.X0 < X1 && Y0 < o.Y1 && o.Y0 < Y1;

    public PathD ToPath() => new() { new(X0, Y0), new(X1, Y0), new(X1, Y1), new(X0, Y1) };
}
