/*
 * Checks each page's painted vector paths against the path areas that VerifyGeometry reports for
 * that page, recording at most one finding per filled or stroked path. Run opens the output PDF
 * once and visits each requested page. For each page it takes the area quads, converts each path's
 * edges into user space and tests them against those quads. Segments turns subpaths into straight
 * edges, flattening cubic curves into chords, and is internal so it can be called without a
 * document.
 */
using Lornetec.Bind.Pdf.Verify;
using Lornetec.Bind.Text;
using PdfPig = UglyToad.PdfPig;
using PdfPigCore = UglyToad.PdfPig.Core;
using PdfPigGraphics = UglyToad.PdfPig.Graphics;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Path crossings: every filled or stroked path of the output page is flattened into edges
/// (curves subdivided) and reported once, at its first edge that crosses one of the page's
/// path areas. A stroked path reaches half its line width beyond its edges.
/// </summary>
public sealed class PathsCheck : IVerificationCheck
{
    public string Id => "paths";

    public bool NeedsPdfium => false;

    public CheckResult Run(VerifyContext context, PageRange pages, CancellationToken ct)
    {
        List<CheckFinding> missing = [];
        using PdfPig.PdfDocument doc = PdfPig.PdfDocument.Open(context.Output.Path);

        foreach (int n in pages.Pages())
        {
            // Cancellation is checked only between pages, so a page already being processed runs
            // to the end.
            ct.ThrowIfCancellationRequested();
            VerifyGeometry.PerPage(missing, n, () =>
            {
                List<Quad> cands = VerifyGeometry.PathAreasOn(context, n);
                // A page with no path areas is skipped before PdfPig loads it.
                if (cands.Count == 0)
                {
                    return;
                }

                PdfPig.Content.Page page = doc.GetPage(n);
                PdfPigCore.TransformationMatrix toUser = VerifyGeometry.ToUser(page);

                foreach (PdfPigGraphics.PdfPath path in page.Paths
                    .Where(static p => p.IsFilled || p.IsStroked)) // clip-only paths paint nothing
                {
                    // Only stroked paths get a margin. With line width 3, half is 1.5, and each
                    // area is passed to Deflate with -1.5 so edges within the stroke's reach still
                    // count.
                    float half = path.IsStroked ? (float)path.LineWidth / 2f : 0f;
                    // With no margin, the original list is reused instead of building a new one.
                    List<Quad> reach = half > 0f
                        ? [.. cands.Select(r => VerifyGeometry.Deflate(r, -half))]
                        : cands;
                    bool Near(PdfPoint a, PdfPoint b) => reach.Any(r => VerifyGeometry.Crosses(r, a, b));

                    // Edges come out of Segments in the page's coordinate system and are converted
                    // with toUser, so they share the space of the area quads.
                    foreach ((PdfPoint a, PdfPoint b) in Segments(path, path.IsFilled)
                        .Select(s => (VerifyGeometry.ToUser(toUser, s.Start), VerifyGeometry.ToUser(toUser, s.End))))
                    {
                        if (Near(a, b))
                        {
                            // The finding's box is the crossing edge itself. A path that is both
                            // filled and stroked is labelled "fill".
                            missing.Add(new CheckFinding(n, "path", EdgeQuad(a, b),
                                path.IsFilled ? "fill" : "stroke", null));
                            // Stopping at the first crossing edge keeps each path to at most one
                            // finding.
                            break;
                        }
                    }
                }
            });
        }

        return new CheckResult(Id, missing, []);
    }

    /// <summary>One edge per painted line. Explicit closes always yield their closing edge;
    /// a filled subpath that is left open is closed back to its start.</summary>
    internal static IEnumerable<(PdfPigCore.PdfPoint Start, PdfPigCore.PdfPoint End)> Segments(
        IEnumerable<PdfPigCore.PdfSubpath> subpaths, bool filled)
    {
        foreach (PdfPigCore.PdfSubpath sub in subpaths)
        {
            // Start and current are reset for every subpath. A Line that comes before any Move
            // still yields its edge but sets no start, so a later Close has nothing to close back
            // to.
            PdfPigCore.PdfPoint? start = null;
            PdfPigCore.PdfPoint? current = null;
            foreach (PdfPigCore.PdfSubpath.IPathCommand cmd in sub.Commands)
            {
                switch (cmd)
                {
                    case PdfPigCore.PdfSubpath.Move m:
                        start = m.Location;
                        current = start;
                        break;
                    case PdfPigCore.PdfSubpath.Line line:
                        yield return (line.From, line.To);
                        current = line.To;
                        break;
                    case PdfPigCore.PdfSubpath.CubicBezierCurve curve:
                        // Flatten the cubic into chords: one per two units of control-polygon
                        // length, clamped to between 8 and 256 chords.
                        double bound = Dist(curve.StartPoint, curve.FirstControlPoint)
                            + Dist(curve.FirstControlPoint, curve.SecondControlPoint)
                            + Dist(curve.SecondControlPoint, curve.EndPoint);
                        // With a control-polygon length of 10, ceil(5) is raised to 8 chords. A
                        // length of 100 gives 50 chords, and a length of 1000 is capped at 256.
                        int steps = (int)Math.Clamp(Math.Ceiling(bound / 2), 8, 256);
                        PdfPigCore.PdfPoint last = curve.StartPoint;
                        for (int i = 1; i <= steps; i++)
                        {
                            // t runs from 1/steps up to exactly 1, where u is 0, so the last chord
                            // ends on the curve's end point.
                            double t = (double)i / steps;
                            double u = 1 - t;
                            PdfPigCore.PdfPoint next = new(
                                u*u*u*curve.StartPoint.X + 3*u*u*t*curve.FirstControlPoint.X
                                    + 3*u*t*t*curve.SecondControlPoint.X + t*t*t*curve.EndPoint.X,
                                u*u*u*curve.StartPoint.Y + 3*u*u*t*curve.FirstControlPoint.Y
                                    + 3*u*t*t*curve.SecondControlPoint.Y + t*t*t*curve.EndPoint.Y);
                            yield return (last, next);
                            last = next;
                        }
                        current = curve.EndPoint;
                        break;
                    case PdfPigCore.PdfSubpath.Close:
                        // Close yields its edge only after a Move has set start. It then moves
                        // current back to start.
                        if (start is PdfPigCore.PdfPoint s && current is PdfPigCore.PdfPoint p)
                        {
                            yield return (p, s);
                            current = s;
                        }

                        break;
                }
            }

            // For a filled subpath that IsClosed reports as open, the edge back to its first point
            // is added, because a fill paints the region as closed.
            if (filled && start is PdfPigCore.PdfPoint first && current is PdfPigCore.PdfPoint end && !sub.IsClosed())
            {
                yield return (end, first);
            }
        }
    }

    /// <summary>
    /// Builds a zero-width quad whose corners are just the two edge points.
    /// </summary>
    private static Quad EdgeQuad(PdfPoint a, PdfPoint b) => new(a, b, b, a);

    private static double Dist(PdfPigCore.PdfPoint a, PdfPigCore.PdfPoint b)
        => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
}
