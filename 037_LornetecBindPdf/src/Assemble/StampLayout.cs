/*
 * Lays out rule-driven text stamps in the top and bottom margins of each output page, checks them
 * against the page's content extents, and writes PDF content operators for them. Apply runs once
 * per page: Layout plans slots stacked away from the edge, Covers tests overlap with a 2-unit
 * margin, and ShrinkToFit sets a scale-and-shift on the page overlay when content must clear the
 * stamps. Placed stamps and warnings are added to lists owned by the caller, with 1-based page
 * numbers. The overlays list is indexed by page.Index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Places stamps in the top and bottom margin bands of each page. When a stamp
/// would cover page content, the page is shrunk to clear the bands where the
/// stamp's rule asks for it; otherwise a warning is recorded.
/// </summary>
internal static class StampLayout
{
    /// <summary>
    /// Horizontal offset from the page edge for left- and right-aligned stamps, in the same units
    /// as space.Width.
    /// </summary>
    public const double Inset = 36;
    public const double Gap = 2;

    public static void Apply(
        BundleNumbering numbering, IReadOnlyList<StampRule> rules,
        IReadOnlyList<PageOverlay> overlays, Func<OutputPage, PageContent> content,
        List<PlacedStamp> placed, List<StampWarning> warnings)
    {
        foreach (var page in numbering.Pages)
        {
            var overlay = overlays[page.Index];
            // The content callback runs only for pages with at least one planned stamp.
            var planned = Layout(page, numbering.Total, rules, overlay.Space);
            if (planned.Count == 0) continue;

            var (source, outputGlyphs, inkOnBand, band) = content(page);

            var covering = planned.Where(s => Covers(s.Area, source)).ToList();

            // A shrink happens when any stamp touches output glyphs, whatever its rule, or when a
            // stamp touching source content has the ShrinkPage rule.
            if (planned.Any(s => Covers(s.Area, outputGlyphs))
                || covering.Any(s => s.Rule.WhenCoveringContent == CoveringRule.ShrinkPage))
            {
                overlay.Shrink = ShrinkToFit(overlay.Space, planned);

                // The extents are moved by the new transform and checked again, because the scale
                // is clamped at half and may not clear the stamps.
                var shifted = source.Concat(outputGlyphs)
                    .Select(b => b.Transform(overlay.Shrink.Value));
                if (shifted.Any(b => planned.Any(s => s.Area.Inflate(2).Intersects(b))))
                {
                    warnings.Add(
                        new(page.Index + 1, "stillCoversAfterShrink"));
                }
            }
            else if (covering.Count > 0)
            {
                warnings.Add(
                    new(page.Index + 1, "coversContent"));
            }

            // The band is transformed by the same shrink so that the containment test below
            // compares it with the stamps in matching coordinates.
            Extent? bandArea = band is { } area
                ? overlay.Shrink is { } shrink ? area.Transform(shrink) : area
                : null;

            var cb = new StringBuilder();
            foreach (var s in planned)
            {
                // The box is filled white and stroked black at 0.75 width, and q/Q keep those
                // settings out of the stamp text.
                if (s.Rule.Boxed)
                {
                    cb.Append(CultureInfo.InvariantCulture,
                        $"q 1 g 0 G 0.75 w {Rect(s.Area)} re B Q\n");
                }

                // An unboxed stamp lying entirely inside the band takes the inkOnBand colour
                // operators; any other stamp is drawn in black.
                cb.Append(CultureInfo.InvariantCulture,
                    $"BT {PageOverlay.FontKey(s.Face.BaseFont)} "
                    + $"{PageOverlay.Num(s.Rule.SizePt)} Tf "
                    + $"{(!s.Rule.Boxed && bandArea is { } b && Contains(s.Area, b)
                        ? inkOnBand
                        : "0 g")} "
                    + $"{PageOverlay.Num(s.BaselineX)} "
                    + $"{PageOverlay.Num(s.BaselineY)} Td "
                    + $"{StandardFace.Encode(s.Text)} Tj ET\n");
                placed.Add(new(page.Index + 1, s.Text,
                    s.Area.X0, s.Area.Y0, s.Area.X1, s.Area.Y1)
                {
                    PackText = s.PackText
                });
            }
            overlay.Draw(cb.ToString(), planned.Select(s => s.Face.BaseFont));
        }
    }

    private static List<Planned> Layout(
        OutputPage page, int total, IReadOnlyList<StampRule> rules, DisplaySpace space)
    {
        var placed = new List<Planned>();
        foreach (var rule in rules)
        {
            var firstPageOnly = rule.AppliesTo == StampScope.FirstPageOfDocument;
            // Front-matter pages take a rule only if it includes front matter and is not
            // first-page-only; other pages skip first-page-only rules unless DocPage is 1.
            if (page.IsFrontMatter
                    ? !rule.IncludeFrontMatter || firstPageOnly
                    : firstPageOnly && page.DocPage != 1) continue;

            var text = StampTokens.Expand(rule.Content, page, total, false).Trim();
            if (text.Length == 0) continue;

            var face = StandardFace.For(rule.Font, rule.Bold);
            var size = rule.SizePt;
            var padding = rule.Boxed ? 3.0 : 0;
            // Face metrics are in thousandths of the font size: an ascent of 700 at 10 pt gives 7.
            var ascent = face.Ascent * size / 1000;
            var descent = face.Descent * size / 1000; // negative
            var width = face.Measure(text, size) + 2 * padding;
            var height = ascent - descent + 2 * padding;

            // When centred on a width of 612, a stamp 100 wide starts at x = 256.
            var x = rule.Alignment switch
            {
                StampAlignment.Left => Inset,
                StampAlignment.Right => space.Width - Inset - width,
                _ => (space.Width - width) / 2,
            };
            // A bottom slot starts MarginPt above the page bottom, and a top slot ends MarginPt
            // below the page top.
            var slot = rule.Edge == StampEdge.Bottom
                ? new Extent(x, rule.MarginPt, x + width, rule.MarginPt + height)
                : new Extent(x, space.Height - rule.MarginPt - height,
                    x + width, space.Height - rule.MarginPt);

            // Stack away from the edge past any stamp already placed there.
            for (var tries = 0; tries < placed.Count; tries++)
            {
                // Each pass moves the slot just past the first clashing stamp's inflated area, and
                // the loop is capped at the number of placed stamps so it always ends.
                var clash = placed.FirstOrDefault(p => p.Area.Inflate(2).Intersects(slot));
                if (clash is null) break;

                var line = clash.Area.Inflate(2);
                slot = rule.Edge == StampEdge.Bottom
                    ? slot with
                    {
                        Y0 = line.Y1, Y1 = line.Y1 + height,
                    }
                    : slot with
                    {
                        Y0 = line.Y0 - height, Y1 = line.Y0,
                    };
            }

            // The baseline sits padding in from the slot's left edge and lifted by padding minus
            // descent, so descenders stay inside the slot. PackText is a second expansion made
            // with the flag set to true.
            placed.Add(new(rule, text, face, slot,
                x + padding, slot.Y0 + padding - descent,
                StampTokens.Expand(rule.Content, page, total, true).Trim()));
        }

        return placed;
    }

    private static bool Covers(Extent area, IReadOnlyList<Extent> content) =>
        content.Any(c => c.Intersects(area.Inflate(2)));

    /// <summary>
    /// Containment is inclusive, so a stamp whose edges touch the band still counts as inside it.
    /// </summary>
    private static bool Contains(Extent inner, Extent outer) =>
        inner.X0 >= outer.X0 && inner.Y0 >= outer.Y0 && inner.X1 <= outer.X1 && inner.Y1 <= outer.Y1;

    /// <summary>
    /// Scales the page, by no less than half, so its content fits between the
    /// bottom and top stamps, centred horizontally and lifted clear of the bottom ones.
    /// </summary>
    private static Affine ShrinkToFit(DisplaySpace space, IReadOnlyList<Planned> planned)
    {
        // below is the highest bottom-stamp top edge plus 2, and above is the distance from the
        // page top to the lowest top-stamp bottom edge plus 2; each is 0 when there are no stamps
        // on that edge.
        var below = planned.Where(s => s.Rule.Edge == StampEdge.Bottom)
            .Select(s => s.Area.Y1 + 2).DefaultIfEmpty(0).Max();
        var above = planned.Where(s => s.Rule.Edge == StampEdge.Top)
            .Select(s => space.Height - s.Area.Y0 + 2).DefaultIfEmpty(0).Max();
        // For a height of 792 with below 30 and above 40, the scale is 722/792, about 0.91, and
        // the page is centred horizontally and raised by below.
        var scale = Math.Max(0.5, (space.Height - above - below) / space.Height);
        return new Affine(scale, 0, 0, scale, space.Width * (1 - scale) / 2, below);
    }

    private static string Rect(Extent b) =>
        $"{PageOverlay.Num(b.X0)} {PageOverlay.Num(b.Y0)} {PageOverlay.Num(b.Width)} {PageOverlay.Num(b.Height)}";

    private sealed record Planned(
        StampRule Rule, string Text, StandardFace Face, Extent Area,
        double BaselineX, double BaselineY, string PackText);
}
