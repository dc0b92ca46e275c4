using Lornetec.Bind.Text;

namespace Lornetec.Bind.Engine.Redaction;

/// <summary>
/// Set membership between the solver's <see cref="PlanMark"/> list and the final masking
/// <see cref="RedactionPlan"/>.
/// </summary>
internal static class PlanCoverage
{
    /// <summary>The ids of <paramref name="marks"/> that are not contained in <paramref name="plan"/>.</summary>
    public static IReadOnlyList<string> Missing(IReadOnlyList<PlanMark> marks, RedactionPlan plan)
    {
        // Entries for the same page are merged, so each lookup sees every plan entry for that
        // page; a page absent from the plan makes all its marks missing.
        var pages = plan.Pages.GroupBy(p => p.Page).ToDictionary(g => g.Key, g => g.ToList());
        // ToList builds fresh per-page lists, so removing matched entries below consumes them
        // without altering the plan.
        var rects = pages.ToDictionary(
            p => p.Key,
            p => p.Value.SelectMany(r => r.Rects).ToList());
        var geom = pages.ToDictionary(
            p => p.Key,
            p => p.Value.SelectMany(r => r.Coverage).ToList());
        var glyph = pages.ToDictionary(
            p => p.Key,
            p => p.Value.SelectMany(r => r.Ranges).ToList());
        var images = pages.ToDictionary(
            p => p.Key,
            p => p.Value.SelectMany(r => r.WholeImages).ToList());
        // Objects match only when they serialise identically under VerifyJson.Options.
        var objects = plan.Objects.Select(ObjectJson).ToList();

        var missing = new List<string>();
        foreach (var mark in marks)
        {
            // An area mark with no rectangles is never contained, and an unrecognised mark kind is
            // always missing.
            var contained = mark switch
            {
                // Containment, not equality: the canonical masking plan may stage more than one
                // step, and the geometric companion a glyph mapping drops may legitimately stay.
                // Glyph stand-ins are matched against the intent that produced them.
                PlanMark.Area a => a.Rects.Count > 0
                    && a.Rects.All(r => rects.GetValueOrDefault(a.Page)?.Remove(r) == true)
                    && a.Geometric.All(r => geom.GetValueOrDefault(a.Page)?.Remove(r) == true)
                    && (a.Intent?.Glyphs is not { } ids
                        || glyph.GetValueOrDefault(a.Page) is { } runs
                            && runs.FirstOrDefault(g => g.Glyphs.SequenceEqual(ids)) is { } glyphs
                            && runs.Remove(glyphs)),
                PlanMark.WholePage w => pages.GetValueOrDefault(w.Page) is { } masked
                    && masked.Any(p => p.WholePage),

                // Remove, not Contains: removing as many entries as there were marks keeps the
                // multiset count exact, so a duplicate mark cannot be satisfied by a single entry.
                PlanMark.WholeImage w => images.GetValueOrDefault(w.Page)?.Remove(w.Image) == true,
                PlanMark.Object o => objects.Remove(ObjectJson(o.Redaction)),
                PlanMark.RasterPage r => pages.GetValueOrDefault(r.Page)
                    is { } masked && masked.Any(p => p.RasterDpi > 0),
                _ => false,
            };
            if (!contained)
                missing.Add(mark.MarkId);
        }
        // Ids follow mark order; no marks gives an empty list.
        return missing;
    }

    /// <summary>
    /// One canonical serialised form of an object redaction, so a solver mark and a plan
    /// entry are comparable.
    /// </summary>
    private static string ObjectJson(ObjectRedaction redaction) =>
        System.Text.Json.JsonSerializer.Serialize(redaction, VerifyJson.Options);
}
