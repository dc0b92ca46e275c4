using System;
using Lornetec.Docx.Layout.Text;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

// Per-face metrics queries.
internal interface IFontMetricsProvider
{
    // The face's own vertical metric block at the given size, in points.
    VerticalMetrics GetVerticalMetrics(SKTypeface typeface, double sizePoints);

    // Per-glyph horizontal advances for a glyph run, in points, written into
    // advancesPoints (one entry per glyph).
    void GetAdvances(SKTypeface typeface, double sizePoints, ReadOnlySpan<ushort> glyphIds, Span<double> advancesPoints);

    // The fractional advance width of a whole single-face run, in points: map the
    // text to glyphs, measure them, then sum the advances.
    double MeasureAdvanceWidth(SKTypeface typeface, double sizePoints, string text, out int glyphCount)
    {
        ArgumentNullException.ThrowIfNull(typeface);
        ArgumentNullException.ThrowIfNull(text);
        // The SKFont is disposed at the end of the method, and the advances themselves come from
        // GetAdvances.
        using var font = new SKFont(typeface, (float)sizePoints);
        var glyphs = font.GetGlyphs(text);
        glyphCount = glyphs.Length;
        // An empty string, or text that maps to no glyphs, measures zero. It also reports a glyph
        // count of zero.
        if (glyphCount == 0) return 0;

        // Runs of up to 128 glyphs use stack space, about 1 KB of doubles. Longer runs allocate on
        // the heap so a long paragraph cannot overflow the stack.
        Span<double> advances = glyphCount <= 128
            ? stackalloc double[glyphCount]
            : new double[glyphCount];
        GetAdvances(typeface, sizePoints, glyphs, advances);

        // When glyphs map 1:1 to chars, a missing glyph for a fixed-width space
        // takes that space's own advance instead of the measured one.
        var oneToOne = glyphs.Length == text.Length;
        double total = 0;
        for (var i = 0; i < advances.Length; i++)
        {
            var advance = advances[i];
            // Glyph 0 is the missing-glyph id. Only a char that FixedWidthSpaces knows gets a
            // replacement advance; any other missing glyph keeps its measured advance.
            if (oneToOne && glyphs[i] == 0 &&
                FixedWidthSpaces.AdvancePoints(text[i], sizePoints) is { } spaceAdvance)
                advance = spaceAdvance;
            total += advance;
        }
        return total;
    }
}
