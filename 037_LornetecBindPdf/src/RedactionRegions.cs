namespace Lornetec.Bind.Pdf;

using Clipper2Lib;
using Lornetec.Bind.Text;

/// <summary>The region a redaction blacks out, as painted rather than as content characters.</summary>
/// <remarks>
/// <p>The union of the quads the redaction scans would clear, with its rings and a bounding box each. Raster hit tests
/// against the bounds and outline hit tests against the rings read the same region; collapsing it to an oriented
/// rectangle instead would cover what a slanted mark does not paint and miss what it does.</p>
/// </remarks>
internal sealed class RedactionRegions
{
    /// <summary>A coordinate well past any page the bind renders.</summary>
    public const float Far = 100000f;

    private readonly PathsD regions;
    private readonly Box bounds;

    private readonly IReadOnlyList<Box> each;

    public RedactionRegions(IEnumerable<Quad> rects)
    {
        // Overlapping quads merge into one set of rings, and NonZero treats a quad as filled
        // whichever way its corners wind. No quads give no rings.
        regions = Clipper.Union(
            new PathsD(rects.Select(static q => new PathD { new PointD(q.P0.X, q.P0.Y), new PointD(q.P1.X, q.P1.Y),
                new PointD(q.P2.X, q.P2.Y), new PointD(q.P3.X, q.P3.Y) })), [], FillRule.NonZero, 4);

        // With no rings this is the all-zero box, which a box spanning the origin would still
        // intersect. MayTouch checks IsEmpty first for that reason.
        bounds = Box.Of(regions.SelectMany(static p => p));
        // The union returns hole rings alongside outer ones, so each hole gets a box here too.
        each = regions.Select(static p => Box.Of(p)).ToList();
    }

    /// <summary>
    /// The region's quads before any clipping, for a redaction whose crop stops short of a band. Clipping them against
    /// the crop beforehand would drop a quad lying wholly beyond it, ahead of the test that says to spare it.
    /// </summary>
    public static RedactionRegions For(PageEditContext context, bool cropBands = true) => new(cropBands
        ? context.Beneath()
        : WithoutBands(context, context.Beneath()));

    /// <summary>
    /// <paramref name="quads"/> without those the band reading left behind, so a mark only a band crop held back stops
    /// reading as a mark. Redactions that keep a band compare the region against it rather than against the crop.
    /// </summary>
    public static IEnumerable<Quad> WithoutBands(PageEditContext context, IEnumerable<Quad> quads)
    {
        var bands = CleaningPages.Bands(context.Page);
        // Only a quad matching a band is dropped. One that merely overlaps a band stays.
        return quads.Where(q => !bands.Contains(q));
    }

    public bool IsEmpty => regions.Count == 0;

    public IReadOnlyList<Box> Boxes => each;

    /// <summary>Whether the region reaches <paramref name="b"/>, within <paramref name="margin"/>.</summary>
    public bool MayTouch(Box b, double margin = 0) => !this.IsEmpty
        && new Box(b.X0 - margin, b.Y0 - margin, b.X1 + margin, b.Y1 + margin).Intersects(bounds);

    /// <summary>Whether a filled <paramref name="outline"/> overlaps the region at all.</summary>
    public bool FillTouches(PathsD outline, FillRule rule)
    {
        if (!this.MayTouch(Box.Of(outline.SelectMany(static p => p))))
        {
            return false;
        }

        // The threshold is above zero so that an outline sharing only an edge or a rounding sliver
        // with the region is not taken as a hit here.
        if (Clipper.Area(Clipper.Intersect(outline, regions, rule, 4)) > 1e-6)
        {
            return true;
        }

        // The intersection is measured from the outline's own flattened curves, which only approximate a glyph's, so a
        // region riding the edge it curves away from can read as a miss. A region reaching into the outline is the
        // mark's area, however little of it the measured outline admits.
        return StrokeTouches(
            new PathsD(outline.Select(Closed)),
            Clipper.InflatePaths(regions, -0.01, JoinType.Miter, EndType.Polygon, 2, 4));
    }

    /// <summary>The region's commands folded out of a filled <paramref name="outline"/>.</summary>
    /// <remarks>
    /// <p>Shifted past the exact measure by a hundredth of a unit: a fill inside the region's boundary then comes to
    /// nothing against the shift, but one lying inside for real comes back a whisker's length of its edge rather than
    /// a keyhole, which the dot test would otherwise have called a dot.</p>
    /// </remarks>
    public PathsD Subtract(PathsD outline, FillRule rule) => Clipper.Difference(
        outline, Clipper.InflatePaths(regions, 0.01, JoinType.Miter, EndType.Polygon, 2, 4), rule, 4);

    /// <summary>Whether a stroked <paramref name="subpath"/> lands within <paramref name="reach"/> of the region.</summary>
    /// <remarks>
    /// <p><paramref name="reach"/> is a quarter of the stroke's width rather than half: the operator paints across the
    /// whole of it, but interpolated glyph outlines draw their edges well inside the strokes written against them, and
    /// a mark that survives the rasteriser must survive the outline scan too.</p>
    /// </remarks>
    public bool StrokeTouches(Subpath subpath, double reach)
    {
        if (!this.MayTouch(Box.Of(subpath.Points), reach))
        {
            return false;
        }

        var band = reach > 0 ? Clipper.InflatePaths(regions, reach, JoinType.Miter, EndType.Polygon, 2, 4) : regions;

        // An open stroke describes an area as thick as its width. One that closes the dot welded onto it, or the band
        // of a wide stroke laid along a straight edge, lands entirely inside even though its only mark on the region
        // stands off it by half the width, so containment has to be decided from the ends the rule winds from.
        if (subpath.Points.Count == 1 || subpath.Points.All(p => p == subpath.Points[0]))
        {
            var findings = band.Select(r => Clipper.PointInPolygon(subpath.Points[0], r)).ToList();
            // A point on a ring's edge counts as touching. Otherwise an odd count of enclosing
            // rings means inside, since a point in a hole is enclosed by both the outer ring and
            // the hole.
            return findings.Contains(PointInPolygonResult.IsOn)
                || (findings.Count(static r => r == PointInPolygonResult.IsInside) % 2) == 1;
        }

        // A closed subpath gets its closing segment, so the edge back to the start is traced too.
        var open = new PathsD { subpath.Closed ? Closed(subpath.Points) : subpath.Points };
        return StrokeTouches(open, band);
    }

    /// <summary>The path shut where it stands open, so a ring this reads cannot come to nothing against the band.</summary>
    private static PathD Closed(PathD path) => path.Count > 1 && path[0] != path[^1]
        ? [.. path, path[0]]
        : path;

    /// <summary>Whether the open paths meet the band.</summary>
    /// <remarks>
    /// <p>Traced as lines alone. A join or cap that arcs out past <paramref name="band"/> without its chord doing so
    /// is missed.</p>
    /// </remarks>
    private static bool StrokeTouches(PathsD path, PathsD band)
    {
        var scan = new ClipperD(4);
        scan.AddOpenSubject(path);
        scan.AddClip(band);

        var hits = new PathsD();
        // Open subjects come back in the last argument and the closed output is discarded. Any
        // piece that survives means a segment lies within the band.
        scan.Execute(ClipType.Intersection, FillRule.NonZero, new PathsD(), hits);
        return hits.Count > 0;
    }
}
