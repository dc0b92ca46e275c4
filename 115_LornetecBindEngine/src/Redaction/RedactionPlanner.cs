/*
 * Builds a redaction plan from a list of marks, after checking that the mark ids match the
 * expected set exactly and that every area mark has rects with area. Marks are grouped into
 * per-page accumulators. Area marks add geometry, coverage rects and, when they have glyphs, glyph
 * ranges. Image marks add images, whole-page and raster-page marks set flags, and object marks are
 * collected separately. When the document text matches the input hash, coverage on pages that
 * already have an entry is widened onto single-rect hits joined to the areas' text hits. The
 * accumulators become a RedactionPlan, which is checked once more for missing marks before it is
 * returned.
 */
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Engine.Redaction;

internal static partial class RedactionPlanner
{
    /// <summary>
    /// Stamped into every plan this method builds.
    /// </summary>
    public const string PlanVersion = "bx1382/1";

    /// <summary>An expected mark absent from the plan fails rather than silently
    /// skipping the erasure.</summary>
    public static RedactionPlan Plan(
        string inputHash,
        IReadOnlyList<PlanMark> marks,
        IReadOnlySet<string> expected,
        DocumentText text,
        PageOpsPlan pageOps,
        CleaningPlan cleaning)
    {
        // Duplicate mark ids collapse into one entry here.
        var requested = marks.Select(m => m.MarkId).ToHashSet(StringComparer.Ordinal);
        // The ids are sorted ordinally so the exception lists them in a fixed order. For example,
        // with expected {a,b} and marks {b,c}, this throws listing [a], and the check for c is
        // never reached.
        var notApplied = expected.Where(id => !requested.Contains(id)).OrderBy(id => id, StringComparer.Ordinal).ToList();
        if (notApplied.Count > 0)
        {
            throw new RedactionPlanException("applied marks not selected", notApplied);
        }

        // Together with the check above, this requires the requested and expected id sets to be
        // equal.
        var skipped = requested.Where(id => !expected.Contains(id)).OrderBy(id => id, StringComparer.Ordinal).ToList();
        if (skipped.Count > 0)
        {
            throw new RedactionPlanException("selected marks not applied for the audience", skipped);
        }

        // Only Area marks are checked. One with no rects at all fails the same way as one with a
        // rect that lacks area.
        var zeroAreas = marks.OfType<PlanMark.Area>().Where(a => a.Rects.Count == 0 || a.Rects.Any(r => !HasArea(r))).Select(a => a.MarkId).ToList();
        if (zeroAreas.Count > 0)
        {
            throw new RedactionPlanException("rects without area", zeroAreas);
        }

        // Sorted by page number, so the PageRedaction list comes out in ascending page order.
        var pages = new SortedDictionary<int, (List<Quad> Geo, List<ImageRef> Images,
            List<GlyphRange> Ranges, List<Quad> Coverage, bool HaltTextPage, bool RasterPage)>();

        (List<Quad> Geo, List<ImageRef> Images, List<GlyphRange> Ranges, List<Quad> Coverage, bool HaltTextPage, bool RasterPage) Page(int page)
        {
            // Creates the entry the first time a page is seen, with empty lists and both flags
            // false. The lists are shared references, so adding to a returned copy updates the
            // stored entry.
            if (!pages.TryGetValue(page, out var entry)) pages[page] = entry = ([], [], [], [], false, false);
            return entry;
        }

        // A null text, or one built for a different input hash, gives an empty map, so no coverage
        // is extended.
        var textByPage = text?.InputHash == inputHash ? text.Pages.ToDictionary(p => p.Page) : new Dictionary<int, PageText>();
        var objects = new List<ObjectRedaction>();
        foreach (var mark in marks)
        {
            switch (mark)
            {
                case PlanMark.Area area:
                    var entry = Page(area.Page);
                    // Geometry and coverage are added even when the mark has no glyph intent. Only
                    // the glyph range depends on it.
                    var glyphs = area.Intent?.Glyphs;
                    if (glyphs is not null)
                    {
                        entry.Ranges.Add(new GlyphRange(area.Rects, glyphs));
                    }
                    entry.Geo.AddRange(area.Geometric);
                    entry.Coverage.AddRange(area.Rects);
                    break;

                case PlanMark.WholeImage image:
                    Page(image.Page).Images.Add(image.Image);
                    break;

                case PlanMark.WholePage page:
                    // The tuple is a value type, so the changed flag must be written back to the
                    // dictionary or it would be lost. Marking the same page twice has no further
                    // effect.
                    pages[page.Page] = Page(page.Page) with { HaltTextPage = true };
                    break;

                case PlanMark.Object obj:
                    objects.Add(obj.Redaction);
                    break;

                case PlanMark.RasterPage raster:
                    pages[raster.Page] = Page(raster.Page) with { RasterPage = true };
                    break;

                default:
                    // Any mark subtype not handled above fails the whole plan.
                    throw new RedactionPlanException("unknown mark", new[] { mark.MarkId });
            }
        }

        // Only pages that already have an entry are extended. Text for pages with no marks is
        // ignored.
        foreach (var (pageNumber, pageText) in textByPage)
        {
            if (pages.TryGetValue(pageNumber, out var pageEntry))
            {
                ExtendOntoAdjacentHit(pageText, marks.OfType<PlanMark.Area>().Where(a => a.Page == pageNumber), pageEntry.Coverage);
            }
        }

        var builders = pages.Select(p => new PageRedaction(p.Key, p.Value.Geo, p.Value.Images, p.Value.HaltTextPage)
        {
            Ranges = p.Value.Ranges,
            Coverage = p.Value.Coverage,

            // Only a RasterPage mark carries a raster resolution.
            RasterDpi = p.Value.RasterPage ? 300 : null,
        }).ToList();
        var plan = new RedactionPlan(inputHash, builders, objects, pageOps, cleaning, PlanVersion);

        var missing = PlanCoverage.Missing(marks, plan);
        // A null result passes, as does an empty one.
        if (missing is { Count: > 0 }) throw new RedactionPlanException("marks missing from the plan", missing);
        return plan;
    }

    /// <summary>Extends the coverage onto the single-rect hits joined to the text hits
    /// whose rects match the areas' rects.</summary>
    private static void ExtendOntoAdjacentHit(PageText page, IEnumerable<PlanMark.Area> areas, List<Quad> coverage)
    {
        // Keeps only hits whose glyph rects match the area's rects one for one.
        var hits = areas
            .Where(a => a.Intent?.Glyphs is not null)
            .Select(a => (a.Rects, Span: BundleMarks.HitOf(page, a.Rects)))
            .Where(h => h.Span is { } span && CoversAdjacency(HitGeometry.Rects(page.Glyphs, span), h.Rects))
            .Select(h => h.Span.Value);

        foreach (var hit in AdjacentHits.Joins(page, hits))
        {
            var rects = HitGeometry.Rects(page.Glyphs, hit);
            // Skips a joined hit whose geometry is missing, empty or spans more than one rect.
            if (rects is not { Count: 1 }) continue;
            var rect = rects[0];

            // The new rect is added only if no existing coverage quad matches it. Because coverage
            // grows inside the loop, this also stops a later hit from duplicating an earlier one.
            if (!coverage.Any(r => Overlaps(rect, r))) coverage.AddRange(rects);
        }
    }

    private static bool CoversAdjacency(IReadOnlyList<Quad> rects, IReadOnlyList<Quad> adjacent)
    {
        // The rects are compared pairwise in order, so the same quads in a different order do not
        // match.
        if (rects.Count != adjacent.Count) return false;
        return rects.Zip(adjacent).All(p => Overlaps(p.First, p.Second));
    }

    /// <summary>Two quads match when every corner of each lies within tolerance of
    /// some corner of the other, in any order.</summary>
    private static bool Overlaps(Quad a, Quad b)
    {
        var first = new[] { a.P0, a.P1, a.P2, a.P3 };
        var second = new[] { b.P0, b.P1, b.P2, b.P3 };

        return first.All(p => second.Any(q => Same(p, q)))
            && second.All(p => first.Any(q => Same(p, q)));
    }

    /// <summary>
    /// The tolerance is 0.01 on each axis, inclusive. (10, 20) and (10.005, 20.01) match, but (10,
    /// 20) and (10.02, 20) do not.
    /// </summary>
    internal static bool Same(PdfPoint p, PdfPoint q)
        => Math.Abs(p.X - q.X) <= 0.01f && Math.Abs(p.Y - q.Y) <= 0.01f;
}
