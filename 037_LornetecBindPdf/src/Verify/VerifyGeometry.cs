using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using PdfPoint = Lornetec.Bind.Text.PdfPoint;

namespace Lornetec.Bind.Pdf.Verify;

/// <summary>
/// What the plan removed on a page, in user space, and the geometry the checks judge it with.
/// Pages are numbered from 1, as the plan numbers them.
/// </summary>
internal static class VerifyGeometry
{
    /// <summary>
    /// Runs one page's part of a check. A page that cannot be read becomes an "unreadable" finding
    /// and the check goes on with the next page; cancellation and running out of memory still end
    /// the check.
    /// </summary>
    public static void PerPage(List<CheckFinding> findings, int page, Action body)
    {
        try
        {
            body();
        }
        catch (Exception e) when (e is not (OperationCanceledException or OutOfMemoryException))
        {
            findings.Add(new CheckFinding(page, "unreadable", null, $"{e.GetType().Name}: {e.Message}"));
        }
    }

    /// <summary>The plan's entries for <paramref name="page"/>; a page may be planned more than once.</summary>
    private static IEnumerable<PageRedaction> Planned(VerifyContext context, int page) =>
        context.Plan.Pages.Where(p => p.Page == page);

    /// <summary>Every area the plan removed on the page: its rects, the coverage of its glyph ranges
    /// and its whole images' placements and draw coverage.</summary>
    public static List<Quad> RemovedOn(VerifyContext context, int page) =>
        [.. Planned(context, page).SelectMany(p => p.Rects
            .Concat(p.Ranges.SelectMany(r => r.Coverage))
            .Concat(p.WholeImages.Select(i => i.Placement))
            .Concat(p.Coverage))];

    /// <summary>Whether the plan removes the whole page.</summary>
    public static bool Whole(VerifyContext context, int page) =>
        Planned(context, page).Any(p => p.WholePage);

    /// <summary>The page's forced-raster density; the larger one where the page is planned twice,
    /// null when it is not rasterized.</summary>
    public static int? RasterDpi(VerifyContext context, int page) =>
        Planned(context, page).Max(p => p.RasterDpi) is > 0 and var dpi ? dpi : null;

    /// <summary>
    /// The bands outside the visible box that cleaning removes, when the plan cleans outside the crop
    /// box and the original draws out there (the same test the cleaning pass makes). Without the
    /// whole-document view there are none.
    /// </summary>
    public static List<Quad> CleaningBands(VerifyContext context, QPdfDoc? unbound, PdfDocument original, int page)
    {
        if (!context.Plan.Cleaning.OutsideCropBox || unbound is null)
            return [];
        QPdfPage p = unbound.GetPage(page - 1);
        return CleaningPages.DrawsOutside(p, original, page) ? CleaningPages.Bands(p) : [];
    }

    /// <summary>
    /// The areas letters were removed from: the plan's rects, where any overlap counts, and the
    /// coverage of its glyph ranges, where a glyph's centre decides. Marks is null when a range
    /// names a glyph the original page does not draw.
    /// </summary>
    public static (List<Quad> Letters, List<Quad>? Marks) GlyphAreasOn(VerifyContext context, int page)
    {
        var planned = Planned(context, page).ToList();
        List<Quad> letters = [.. planned.SelectMany(p => p.Rects)];
        var ranges = planned.SelectMany(p => p.Ranges).ToList();
        if (ranges.Count == 0)
            return (letters, []);

        using var source = PdfDocument.Open(StoredFile.ReadAllBytes(context.Original.Path));
        LetterMap map = LetterMaps.Walk(source, page);
        var drawn = Enumerable.Range(0, map.Glyphs.Count).Select(map.IdOf).ToHashSet();
        if (!ranges.All(r => r.Glyphs.All(drawn.Contains)))
            return (letters, null);
        return (letters, [.. ranges.SelectMany(r => r.Coverage)]);
    }

    /// <summary>The areas paths were removed from: the plan's rects.</summary>
    public static List<Quad> PathAreasOn(VerifyContext context, int page) =>
        [.. Planned(context, page).SelectMany(p => p.Rects)];

    /// <summary>PdfPig's page space (crop box origin, /Rotate applied) to user space.</summary>
    public static TransformationMatrix ToUser(Page page)
    {
        Affine a = PigSpace.ToUser(page);
        return TransformationMatrix.FromValues(a.A, a.B, a.C, a.D, a.E, a.F);
    }

    public static PdfPoint ToUser(TransformationMatrix toUser, UglyToad.PdfPig.Core.PdfPoint p)
    {
        var u = toUser.Transform(p);
        return new PdfPoint((float)u.X, (float)u.Y);
    }

    public static Quad ToUser(TransformationMatrix toUser, PdfRectangle r) => CornersToUser(toUser, r);

    /// <summary>A rectangle's corners, bottom-left, bottom-right, top-right, top-left, in user space;
    /// a rotated rectangle keeps its own corners.</summary>
    public static Quad CornersToUser(TransformationMatrix toUser, PdfRectangle r) =>
        new(ToUser(toUser, r.BottomLeft), ToUser(toUser, r.BottomRight),
            ToUser(toUser, r.TopRight), ToUser(toUser, r.TopLeft));

    /// <summary>
    /// The quad with every side moved inward by <paramref name="by"/> (outward when negative),
    /// measured square to the side. A quad shrunk past its middle collapses to the middle.
    /// </summary>
    public static Quad Deflate(Quad q, float by)
    {
        float ux = q.P1.X - q.P0.X, uy = q.P1.Y - q.P0.Y;
        float vx = q.P3.X - q.P0.X, vy = q.P3.Y - q.P0.Y;
        float area = MathF.Abs(ux * vy - uy * vx);
        float lu = MathF.Sqrt(ux * ux + uy * uy), lv = MathF.Sqrt(vx * vx + vy * vy);
        // A quad with no area has no sides to move.
        if (area <= 0 || lu <= 0 || lv <= 0)
            return q;
        // The sides along v are area/lv apart, so moving each by `by` is a fraction by*lv/area of
        // u; likewise for the sides along u.
        float a = Math.Min(0.5f, by * lv / area), b = Math.Min(0.5f, by * lu / area);
        PdfPoint At(PdfPoint p, float su, float sv) =>
            new(p.X + su * ux + sv * vx, p.Y + su * uy + sv * vy);
        return new Quad(At(q.P0, a, b), At(q.P1, -a, b), At(q.P2, -a, -b), At(q.P3, a, -b));
    }

    /// <summary>Whether a point lies in the quad, its edges included.</summary>
    public static bool Contains(Quad q, PdfPoint p) => GlyphHitTest.Contains(q, p);

    /// <summary>Whether the segment from <paramref name="a"/> to <paramref name="b"/> reaches into the
    /// quad: an end inside it, or the segment meeting one of its edges.</summary>
    public static bool Crosses(Quad q, PdfPoint a, PdfPoint b)
    {
        if (Contains(q, a) || Contains(q, b))
            return true;
        PdfPoint[] c = [q.P0, q.P1, q.P2, q.P3];
        for (int i = 0; i < 4; i++)
            if (Meet(a, b, c[i], c[(i + 1) % 4]))
                return true;
        return false;
    }

    /// <summary>Whether two segments share a point, touching ends and collinear overlaps included.</summary>
    private static bool Meet(PdfPoint p1, PdfPoint p2, PdfPoint q1, PdfPoint q2)
    {
        static float Cross(PdfPoint o, PdfPoint a, PdfPoint b) =>
            (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        static bool Within(PdfPoint o, PdfPoint a, PdfPoint p) =>
            Math.Min(o.X, a.X) <= p.X && p.X <= Math.Max(o.X, a.X)
            && Math.Min(o.Y, a.Y) <= p.Y && p.Y <= Math.Max(o.Y, a.Y);
        float d1 = Cross(q1, q2, p1), d2 = Cross(q1, q2, p2), d3 = Cross(p1, p2, q1), d4 = Cross(p1, p2, q2);
        if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
            return true;
        return (d1 == 0 && Within(q1, q2, p1)) || (d2 == 0 && Within(q1, q2, p2))
            || (d3 == 0 && Within(p1, p2, q1)) || (d4 == 0 && Within(p1, p2, q2));
    }
}
