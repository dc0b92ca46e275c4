/*
 * Decides whether a mapped glyph lies under a removal rectangle, and offers geometry helpers for
 * four-corner quads. Rectangles are widened by Prepare before being passed to Hits. Hits tries the
 * cheapest test first: the glyph's nominal box, then its reach, and only then its ink shape.
 */
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Whether a mapped glyph is under a removal rectangle: its nominal box overlapping
/// the rectangle counts; otherwise, when its reach overlaps, its ink quad decides.
/// </summary>
internal static class GlyphHitTest
{
    /// <summary>Each removal rectangle outset 0.01 units away from its centre.
    /// </summary>
    public static List<Quad> Prepare(IEnumerable<Quad> rects) =>
        rects.Select(static a =>
        {
            var fx = new[] { a.P0.X, a.P1.X, a.P2.X, a.P3.X };
            var fy = new[] { a.P0.Y, a.P1.Y, a.P2.Y, a.P3.Y };
            var cx = fx.Average();
            var cy = fy.Average();
            // Each coordinate moves 0.01 away from the centre by sign: with centre x 5, corner x
            // 10 becomes 10.01, while a coordinate equal to the centre stays put.
            static PdfPoint f(PdfPoint p, float cx, float cy) =>
                new(p.X + Math.Sign(p.X - cx) * 0.01f, p.Y + Math.Sign(p.Y - cy) * 0.01f);
            return new Quad(f(a.P0, cx, cy), f(a.P1, cx, cy), f(a.P2, cx, cy),
                f(a.P3, cx, cy));
        }).ToList();

    public static bool Hits(MappedGlyph g, Quad rect)
    {
        if (g.Box.Overlaps(rect))
            return true;
        if (!g.Reach.Overlaps(rect))
            return false;
        // Ink is computed only once the reach overlaps; a null ink shape counts as a miss.
        var shape = g.Shape.Ink();
        return shape is not null && shape.Value.Overlaps(rect);
    }

    public static PdfPoint Centre(Quad q) =>
        new((q.P0.X + q.P1.X + q.P2.X + q.P3.X) / 4, (q.P0.Y + q.P1.Y + q.P2.Y + q.P3.Y) / 4);

    public static bool Contains(Quad q, PdfPoint p)
    {
        Span<PdfPoint> pts = [q.P0, q.P1, q.P2, q.P3];
        bool pos = false, neg = false;
        for (int i = 0; i < 4; i++)
        {
            var a = pts[i];
            var b = pts[(i + 1) % 4];
            // The sign of the cross product shows which side of edge a-b the point lies on.
            float cross = (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);
            pos |= cross < 0;
            neg |= cross > 0;
        }

        // The point is inside, or on an edge where cross is zero, when no two edges disagree in
        // sign; this holds for a convex quad wound either way.
        return !(pos && neg);
    }

    public static (float MinX, float MinY, float MaxX, float MaxY) Bounds(Quad q)
    {
        var xs = new[] { q.P0.X, q.P1.X, q.P2.X, q.P3.X };
        var ys = new[] { q.P0.Y, q.P1.Y, q.P2.Y, q.P3.Y };
        return (xs.Min(), ys.Min(), xs.Max(), ys.Max());
    }
}
