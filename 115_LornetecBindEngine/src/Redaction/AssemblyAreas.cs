/*
 * Builds per-page redaction areas from a redaction plan, attaches a reason to each area, and lists
 * the plan marks whose areas cannot be found. From keeps only pages that have coverage, whole
 * images or a whole-page flag. WithReasons and Missing then read the areas it produces.
 */
using System.Collections.ObjectModel;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Engine.Redaction;

internal static class AssemblyAreas
{
    public static IReadOnlyDictionary<int, SourceRedaction> From(RedactionPlan plan) =>
        plan.Pages.Where(p => p.WholePage || p.Coverage.Count > 0 || p.WholeImages.Count > 0)
            .ToDictionary(p => p.Page, p =>
            {
                var rects = new List<Quad>();
                // Each whole image contributes its placement quad, in the order WholeImages lists
                // them.
                rects.AddRange(p.WholeImages.Select(i => i.Placement));

                return new SourceRedaction(p.Coverage, new ReadOnlyCollection<Quad>(rects), p.WholePage);
            });

    public static IReadOnlyDictionary<int, SourceRedaction> WithReasons(
        IReadOnlyDictionary<int, SourceRedaction> areas,
        IReadOnlyList<PlanMark> marks)
    {
        return areas.ToDictionary(a => a.Key, a =>
        {
            var reasons = marks.OfType<PlanMark.Area>()
                .Where(m => m.Page == a.Key)
                .SelectMany(m => m.Rects.Select(r => (r, m.Reason)))
                .ToList();

            var result = new List<string>();
            result.AddRange(reasons.Select(o => o.Reason));
            // Rects beyond the first reasons.Count are treated as joined areas, so the leading
            // rects must line up one-to-one with mark rects. For example, with 2 mark rects and 3
            // rects, the third rect gets the joined reasons of whichever mark rects it encloses.
            result.AddRange(a.Value.Rects.Skip(reasons.Count).Select(joined => JoinReasons(reasons.Where(o => joined.Encloses(o.r)).Select(o => o.Reason))));
            result.AddRange(marks.OfType<PlanMark.WholeImage>().Where(m => m.Page == a.Key).Select(m => m.Reason));
            var reason = result;
            // There must be one reason per rect plus one per whole image, and a mismatch throws
            // rather than leaving reasons misaligned.
            if (reason.Count != a.Value.Rects.Count + a.Value.WholeImages.Count)
            {
                throw new InvalidOperationException($"page {a.Key}: {reason.Count} reasons for {a.Value.Rects.Count + a.Value.WholeImages.Count} areas");
            }

            return a.Value with { Reasons = reason };
        });
    }

    private static string? JoinReasons(IEnumerable<string?> reasons)
    {
        // Null reasons are dropped and duplicates are compared ordinally, so an empty or all-null
        // input returns null.
        var list = reasons.OfType<string>().Distinct(StringComparer.Ordinal).ToList();
        if (list == null || list.Count < 1)
            return null;

        return string.Join(", ", list);
    }

    public static IReadOnlyList<string> Missing(IReadOnlyList<PlanMark> marks, IReadOnlyDictionary<int, SourceRedaction> areas)
    {
        var remaining = areas.ToDictionary(a => a.Key, a => a.Value.Rects.ToList());
        var images = areas.ToDictionary(a => a.Key, a => a.Value.WholeImages.ToList());
        var missing = new List<string>();
        foreach (var mark in marks)
        {
            // Remove consumes the matched rect or image, so two marks cannot claim the same one.
            // An Area mark with no rects counts as missing, while Object and RasterPage marks
            // always count as found.
            var found = mark switch
            {
                PlanMark.Area m => m.Rects.Count > 0 && m.Rects.All(r => remaining.GetValueOrDefault(m.Page)?.Remove(r) ?? false),
                PlanMark.WholeImage m => images.GetValueOrDefault(m.Page)?.Remove(m.Image.Placement) ?? false,
                PlanMark.WholePage m => areas.GetValueOrDefault(m.Page)?.WholePage ?? false,
                PlanMark.Object or PlanMark.RasterPage => true,
                _ => false,
            };

            if (!found)
            {
                missing.Add(mark.MarkId);
            }
        }
        return missing;
    }
}
