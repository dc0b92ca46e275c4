namespace Lornetec.Bind.Text;

/// <summary>
/// Which glyphs a comment rectangle covers: the glyph's cell (or its box, lacking a
/// cell) overlaps the rectangle, with a hair of tolerance at the edge so a rectangle
/// built from a neighbouring glyph's cell still claims it.
/// </summary>
public static class GlyphRemoval
{
    /// <summary>PDF units of tolerance at a rectangle's edge.</summary>
    public const float EdgeTolerance = 0.01f;

    /// <summary>Whether a glyph falls under a rectangle grown by <see cref="EdgeTolerance"/>.</summary>
    public static bool Removes(Glyph g, Quad grown) => (g.Cell ?? g.Box).Overlaps(grown);

    /// <summary>Indices of the glyphs <paramref name="rects"/> cover on <paramref name="page"/>.</summary>
    public static HashSet<int> Removed(PageText page, IReadOnlyList<Quad> rects)
    {
        // Each rect is grown once here rather than once per glyph.
        var grown = rects.Select(r => r.Grow(EdgeTolerance)).ToList();
        var removed = new HashSet<int>();
        // Indices refer to page.Glyphs. Glyphs with no text are never returned, even when covered.
        for (var i = 0; i < page.Glyphs.Count; i++)
            if (page.Glyphs[i].TextLength > 0 && grown.Any(r => Removes(page.Glyphs[i], r)))
                removed.Add(i);
        return removed;
    }
}
