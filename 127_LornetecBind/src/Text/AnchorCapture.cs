namespace Lornetec.Bind.Text;

/// <summary>
/// Build one addressing anchor per comment rectangle: a text anchor from the text
/// run the rect covers when the rect fits that run and no image overlaps it, an
/// image anchor from the last overlapping image when the rect covers no text, else
/// a visual anchor. A comment is never dropped for lack of an anchor: a visual one
/// is always available.
/// </summary>
public static class AnchorCapture
{
    /// <summary>Characters of context captured on each side of a text run.</summary>
    public const int ContextLength = 32;

    /// <summary>
    /// PDF slack around a comment rectangle when deciding it covers exactly a text
    /// run: the line box of a selection rect extends past its first and last
    /// glyphs by glyph padding and descenders, never by a full glyph.
    /// </summary>
    public const float TextSlack = 2;

    public static IReadOnlyList<Anchor> Capture(
        PageText page, IReadOnlyList<Quad> rects, IReadOnlyList<PlacedImage> images) =>
        rects.Select(rect =>
        {
            // When several images overlap the rect, the last one in the list wins. Images on other
            // pages never count.
            var image = images.LastOrDefault(i => i.Page == page.Page && i.Placement.Overlaps(rect));
            // An image anchor is built only here, when the rect covers no text; its rect is stored
            // in the image's unit square.
            if (Covered(page, rect) is not { } run)
                return image is null
                    ? new Anchor.Region([], rect)
                    : (Anchor)new Anchor.Image(image.ObjectHash, image.DHash, image.ToUnit(rect));
            // Covered text with an overlapping image, or a rect reaching past the ink by more than
            // TextSlack, falls back to a region anchor. An image anchor is never built in this
            // case.
            return image is null && Fits(page, rect)
                ? (Anchor)Of(page, run)
                : new Anchor.Region([], rect);
        }).ToList();

    /// <summary>The text run an anchor addresses: range, covered text, and context.</summary>
    public static Anchor.Text Of(PageText page, TextRange range) => new(
        range,
        page.Text.Substring(range.Start, range.Length),
        page.Text.Substring(
            Math.Max(0, range.Start - ContextLength),
            range.Start - Math.Max(0, range.Start - ContextLength)),
        page.Text.Substring(
            range.Start + range.Length,
            Math.Min(page.Text.Length, range.Start + range.Length + ContextLength)
            - (range.Start + range.Length)),
        page.Origin);

    /// <summary>
    /// The run spanned by the glyphs carrying text that fall under
    /// <paramref name="rect"/> grown by the edge tolerance, or <see langword="null"/>
    /// when there are none.
    /// </summary>
    static TextRange? Covered(PageText page, Quad rect)
    {
        var slacked = rect.Grow(GlyphRemoval.EdgeTolerance);
        // Sentinels: with no matching glyph, end stays below start.
        var start = int.MaxValue;
        var end = -1;
        foreach (var g in page.Glyphs)
        {
            // Glyphs carrying no text must not widen the run.
            if (g.TextLength == 0) continue;
            if (!GlyphRemoval.Removes(g, slacked)) continue;
            // The run reaches from the lowest start to the highest end, so characters of uncovered
            // glyphs between them are included.
            start = Math.Min(start, g.TextStart);
            end = Math.Max(end, g.TextStart + g.TextLength);
        }

        if (end <= start) return null;
        return new TextRange(page.Page, start, end - start);
    }

    /// <summary>
    /// Whether <paramref name="rect"/> reaches past the ink of the glyphs it covers
    /// by no more than <see cref="TextSlack"/> on any side.
    /// </summary>
    static bool Fits(PageText page, Quad rect)
    {
        var slacked = rect.Grow(GlyphRemoval.EdgeTolerance);
        var minX = float.MaxValue;
        var minY = float.MaxValue;
        var maxX = float.MinValue;
        var maxY = float.MinValue;
        foreach (var g in page.Glyphs)
        {
            // Unlike Covered, glyphs without text still widen the ink bounds here. Fits is reached
            // only after Covered found a run, so at least one glyph matches and the bounds are
            // set.
            if (!GlyphRemoval.Removes(g, slacked)) continue;
            var ink = Bounds(Ink(g));
            minX = Math.Min(minX, ink.Minimum.X);
            minY = Math.Min(minY, ink.Minimum.Y);
            maxX = Math.Max(maxX, ink.Maximum.X);
            maxY = Math.Max(maxY, ink.Maximum.Y);
        }

        var flat = Bounds(rect);
        // Example: ink spanning x 100 to 180 accepts a rect from 98 to 182; a rect starting at
        // 97.9 fails.
        return flat.Minimum.X >= minX - TextSlack && flat.Minimum.Y >= minY - TextSlack
            && flat.Maximum.X <= maxX + TextSlack && flat.Maximum.Y <= maxY + TextSlack;
    }

    /// <summary>
    /// Same choice as GlyphRemoval.Removes: the cell when present, else the box.
    /// </summary>
    static Quad Ink(Glyph g) => g.Cell ?? g.Box;

    static (PdfPoint Minimum, PdfPoint Maximum) Bounds(Quad q) => (
        new(Math.Min(Math.Min(q.P0.X, q.P1.X), Math.Min(q.P2.X, q.P3.X)),
            Math.Min(Math.Min(q.P0.Y, q.P1.Y), Math.Min(q.P2.Y, q.P3.Y))),
        new(Math.Max(Math.Max(q.P0.X, q.P1.X), Math.Max(q.P2.X, q.P3.X)),
            Math.Max(Math.Max(q.P0.Y, q.P1.Y), Math.Max(q.P2.Y, q.P3.Y))));
}
