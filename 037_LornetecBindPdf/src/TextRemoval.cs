using System.Collections.Generic;
using System.Linq;
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Decides, glyph by glyph, what a mark removes: the page's letters hit by the
/// mark's areas, the glyphs its marked ranges name, and the combining marks that
/// belong to any of them (the ones that follow a removed letter in its text
/// sequence, and the ones whose centre sits on a removed letter).
/// </summary>
internal static class TextRemoval {
    /// <summary>
    /// The glyphs a mark removes, in page order. Refuses when a marked range names
    /// a glyph the page doesn't draw.
    /// </summary>
    public static List<MappedGlyph> Select(LetterMap map, IReadOnlyList<Quad> areas, PageRedaction page) {
        // Glyphs are compared by reference, so two glyphs with the same letter and box stay
        // distinct, and the final filter only matches instances taken from map.Glyphs.
        var removed = new HashSet<MappedGlyph>(ReferenceEqualityComparer.Instance);
        if (page.Ranges.Count > 0) {
            removed.UnionWith(Intended(map, page.Ranges)
                ?? throw new RefusedException("glyphIdentityMissing", "a mark names a glyph the page doesn't draw"));
        }
        var prepared = GlyphHitTest.Prepare(areas);
        removed.UnionWith(map.Glyphs.Where(g => prepared.Any(r => GlyphHitTest.Hits(g, r))));
        // The start indices are fixed before the trailing marks are added, so the loop works only
        // from glyphs hit by ranges or areas.
        var indices = Enumerable.Range(0, map.Glyphs.Count)
            .Where(i => removed.Contains(map.Glyphs[i]))
            .ToList();
        foreach (var index in indices) {
            removed.UnionWith(TrailingCombining(map, index));
        }
        // Only non-combining glyphs carry marks here, so a combining mark never pulls in another.
        removed.UnionWith(CombiningOver(map, removed));
        return map.Glyphs.Where(removed.Contains).ToList();
    }

    /// <summary>
    /// The INTENT of a draw: each range's own glyphs, each of which must have its
    /// centre inside the range's coverage (grown by one point), plus the page's
    /// glyphs whose centre lies inside those glyphs' cells. NULL when a range names
    /// no glyph, or a glyph the page doesn't hold or that lies outside its coverage.
    /// </summary>
    public static List<MappedGlyph>? Intended(LetterMap map, IEnumerable<GlyphRange> ranges) {
        var unseen = Unseen.Index(map);
        var glyphs = new List<MappedGlyph>();
        foreach (var r in ranges) {
            var area = r.Coverage.Select(c => c.Grow(1f))
                .ToList();
            // A range with no glyphs refuses the whole mark instead of being skipped.
            if (r.Glyphs.Count == 0) { return null; }
            foreach (var key in r.Glyphs) {
                // One missing or misplaced key refuses every range, so the mark never removes only
                // part of what it names.
                if (!unseen.TryGetValue(key, out var gi)
                    || !area.Any(c => GlyphHitTest.Contains(c, GlyphHitTest.Centre(map.Glyphs[gi].Box)))) {
                    return null;
                }
                glyphs.Add(map.Glyphs[gi]);
            }
        }
        // Cells are fixed before the ride-along letters are added, so those letters never widen
        // the set. An intended glyph whose centre lies in its own cell is listed twice; the
        // HashSet in Select absorbs that.
        var cells = Cells(glyphs);
        // The page's own letters whose centre lies in the intended glyphs' cells ride along.
        glyphs.AddRange(map.Glyphs.Where(g => cells.Any(c => GlyphHitTest.Contains(c, GlyphHitTest.Centre(g.Box)))));
        return glyphs;
    }

    /// <summary>
    /// The boxes of the given glyphs.
    /// </summary>
    public static List<Quad> Cells(IEnumerable<MappedGlyph> intent) {
        return intent.Select(g => g.Box).ToList();
    }

    /// <summary>
    /// The page's combining marks whose centre lies on one of the removed
    /// non-combining glyphs.
    /// </summary>
    private static List<MappedGlyph> CombiningOver(LetterMap map, HashSet<MappedGlyph> removed) {
        var carriers = GlyphHitTest.Prepare(removed
            .Where(g => !LetterMap.IsCombining(g.Unicode))
            .Select(g => g.Box));
        return map.Glyphs
            .Where(g => LetterMap.IsCombining(g.Unicode)
                && carriers.Any(c => GlyphHitTest.Contains(c, GlyphHitTest.Centre(g.Box))))
            .ToList();
    }

    /// <summary>
    /// The combining marks that directly follow the glyph at <paramref name="index"/>
    /// in the same text sequence.
    /// </summary>
    private static IEnumerable<MappedGlyph> TrailingCombining(LetterMap map, int index) {
        // The walk stops at the first non-combining glyph or change of text sequence, so marks
        // before the letter are not taken.
        for (var next = index + 1;
             next < map.Glyphs.Count
             && map.Glyphs[next].TextSequence == map.Glyphs[index].TextSequence
             && LetterMap.IsCombining(map.Glyphs[next].Unicode);
             next++) {
            yield return map.Glyphs[next];
        }
    }
}
