using System.Text;
using Clipper2Lib;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Vector paths under the redaction regions. A fill is rewritten as its outline with the regions
/// folded out; a stroke keeps the pieces of its segments that stay clear of the regions by half its
/// width; a clip that reaches a region keeps only its outline outside them. Paths wholly clear of
/// the regions are left as written. Rewritten geometry is flattened to line segments, in the
/// coordinates of the matrix in force where the path was drawn.
/// </summary>
public sealed class PathEditStep : IPageEditStep
{
    public string Id => "paths";

    public StepOutcome Apply(PageEditContext context, CancellationToken ct)
    {
        RedactionRegions regions = RedactionRegions.For(context, cropBands: true);
        if (regions.IsEmpty)
            return new StepOutcome.Unchanged();
        if (PageContent.Lex(context, out var bytes, out var ops) is { } lexRefusal)
            return lexRefusal;

        var resources = context.Page.GetHandle().GetInheritedOrDefault<QPdfDict>("/Resources");
        var edits = new ContentEdits(ops);
        int segments = 0;
        foreach (var paint in PathScanner.Scan(ops, Affine.Identity, resources).OfType<ContentEvent.Paint>())
        {
            ct.ThrowIfCancellationRequested();
            string name = ops[paint.Op].Name;
            bool fills = name is "f" or "F" or "f*" or "B" or "B*" or "b" or "b*";
            bool strokes = name is "S" or "s" or "B" or "B*" or "b" or "b*";
            var rule = name.EndsWith('*') ? FillRule.EvenOdd : FillRule.NonZero;
            double reach = Reach(paint);

            bool fillHit = fills && regions.FillTouches(Outline(paint), rule);
            bool strokeHit = strokes && paint.Subpaths.Any(s => regions.StrokeTouches(s, reach));
            bool clipHit = ClipReaches(paint, ops, regions);
            if (!fillHit && !strokeHit && !clipHit)
                continue;

            // The path is rewritten as one range, so anything but path construction inside it refuses.
            if (!PathScanner.PathOnly(ops, paint.FirstOp, paint.Op - 1))
                return new StepOutcome.Refused("pathInterleaved", $"op {paint.Op}");
            if (ContentEdits.QueuedByAnother(context.Edits, ops, paint.FirstOp))
                return new StepOutcome.Refused("pathQueued", $"op {paint.FirstOp}");
            // A path drawn through a matrix that cannot be inverted has no coordinates to write back in.
            if (paint.Ctm.Inverse() is not { } toPath)
                return new StepOutcome.Refused("pathMatrix", $"op {paint.Op}");

            var draw = new StringBuilder();
            if (fills)
            {
                PathsD kept = fillHit ? regions.Subtract(Outline(paint), rule) : Outline(paint);
                if (kept.Count > 0)
                    draw.Append(Polygons(kept, toPath)).Append(rule == FillRule.EvenOdd ? " f*" : " f");
            }
            if (strokes)
            {
                PathsD kept = strokeHit ? StrokeOutside(context, paint, reach) : Lines(paint);
                if (kept.Count > 0)
                    draw.Append(draw.Length > 0 ? " " : "").Append(Polylines(kept, toPath)).Append(" S");
            }
            if (paint.ClipOp is { } clipOp)
            {
                // The clip takes effect after the paint, as W before a painting operator does.
                string clip = clipHit
                    ? KeptClip(paint, ops, bytes, regions) ?? "0 0 0 0 re W n"
                    : Encoding.Latin1.GetString(bytes, ops[paint.FirstOp].Start, ops[paint.Op - 1].End - ops[paint.FirstOp].Start) + " n";
                draw.Append(draw.Length > 0 ? " " : "").Append(clip);
            }

            edits.Replace(paint.FirstOp, paint.Op, draw.ToString());
            segments += paint.Subpaths.Sum(s => Math.Max(1, s.Points.Count - 1));
        }

        if (!edits.Any)
            return new StepOutcome.Unchanged();
        if (edits.Queue(context.Edits) is { } queueRefusal)
            return new StepOutcome.Refused(queueRefusal, null);
        return new StepOutcome.Edited(new RewriteStats(0, 0, segments, 0),
            [new RemovedItem(context.Redaction.Page, RemovedKind.Path, $"{segments} segments")]);
    }

    /// <summary>Whether the clip a paint sets (W or W* before it) reaches the regions.</summary>
    internal static bool ClipReaches(ContentEvent.Paint paint, IReadOnlyList<ContentOp> ops, RedactionRegions regions) =>
        paint.ClipOp is { } clipOp && regions.FillTouches(Outline(paint), ClipRule(ops, clipOp));

    /// <summary>
    /// The clip a paint sets, with the regions folded out, written as path operators and
    /// <c>W n</c> (<c>W* n</c> for an even-odd clip) in the paint's own coordinates; null when
    /// nothing of the clip is left.
    /// </summary>
    internal static string? KeptClip(ContentEvent.Paint paint, IReadOnlyList<ContentOp> ops, byte[] bytes, RedactionRegions regions)
    {
        if (paint.ClipOp is not { } clipOp || paint.Ctm.Inverse() is not { } toPath)
            return null;
        var rule = ClipRule(ops, clipOp);
        PathsD kept = regions.Subtract(Outline(paint), rule);
        if (kept.Count == 0)
            return null;
        return Polygons(kept, toPath) + (rule == FillRule.EvenOdd ? " W* n" : " W n");
    }

    private static FillRule ClipRule(IReadOnlyList<ContentOp> ops, int clipOp) =>
        ops[clipOp].Name == "W*" ? FillRule.EvenOdd : FillRule.NonZero;

    /// <summary>The painted subpaths as closed rings, as a fill or clip reads them.</summary>
    private static PathsD Outline(ContentEvent.Paint paint) =>
        new(paint.Subpaths.Where(s => s.Points.Count > 0).Select(s => s.Points));

    /// <summary>The painted subpaths as strokes draw them, closed ones back to their start.</summary>
    private static PathsD Lines(ContentEvent.Paint paint) =>
        new(paint.Subpaths.Where(s => s.Points.Count > 0)
            .Select(s => s.Closed && s.Points.Count > 1 && s.Points[0] != s.Points[^1] ? [.. s.Points, s.Points[0]] : s.Points));

    /// <summary>Half the stroke's width in page units: the line width through the paint's matrix.</summary>
    private static double Reach(ContentEvent.Paint paint) =>
        paint.State.LineWidth / 2 * Math.Sqrt(Math.Abs(paint.Ctm.A * paint.Ctm.D - paint.Ctm.B * paint.Ctm.C));

    /// <summary>
    /// The pieces of the stroke's segments that stay clear of the regions grown by the stroke's
    /// reach, so nothing the stroke paints lands on a region.
    /// </summary>
    private static PathsD StrokeOutside(PageEditContext context, ContentEvent.Paint paint, double reach)
    {
        var quads = context.Beneath();
        var region = Clipper.Union(new PathsD(quads.Select(static q => new PathD
            { new PointD(q.P0.X, q.P0.Y), new PointD(q.P1.X, q.P1.Y), new PointD(q.P2.X, q.P2.Y), new PointD(q.P3.X, q.P3.Y) })),
            [], FillRule.NonZero, 4);
        var band = Clipper.InflatePaths(region, reach + 0.01, JoinType.Miter, EndType.Polygon, 2, 4);
        var clipper = new ClipperD(4);
        clipper.AddOpenSubject(Lines(paint));
        clipper.AddClip(band);
        var closed = new PathsD();
        var open = new PathsD();
        clipper.Execute(ClipType.Difference, FillRule.NonZero, closed, open);
        return open;
    }

    private static string Polygons(PathsD rings, Affine toPath) =>
        string.Join(" ", rings.Where(r => r.Count > 0).Select(r => Points(r, toPath) + " h"));

    private static string Polylines(PathsD lines, Affine toPath) =>
        string.Join(" ", lines.Where(l => l.Count > 1).Select(l => Points(l, toPath)));

    private static string Points(PathD points, Affine toPath) =>
        string.Join(" ", points.Select((p, i) =>
        {
            var (x, y) = toPath.Apply(p.x, p.y);
            return PageContent.Num(x) + " " + PageContent.Num(y) + (i == 0 ? " m" : " l");
        }));
}
