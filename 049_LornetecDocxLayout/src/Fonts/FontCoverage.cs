using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// Memoised "does this face have a real glyph for this codepoint?" checks.
/// </summary>
/// <remarks>
/// Only the face's own glyph ids are consulted; no fallback face is involved.
/// </remarks>
internal static class FontCoverage
{
    /// <summary>
    /// A memo of every codepoint this face has already been asked about.
    /// </summary>
    private static readonly ConditionalWeakTable<SKTypeface, ConcurrentDictionary<int, bool>> Memo = new();

    /// <summary>
    /// Whether the notdef glyph of a face has a positive advance, memoised per face.
    /// </summary>
    private static readonly ConditionalWeakTable<SKTypeface, StrongBox<bool>> NotdefAdvanceMemo = new();

    /// <summary>
    /// Whether <paramref name="typeface"/> has a real glyph for <paramref name="codepoint"/>.
    /// </summary>
    /// <param name="typeface">The face to ask.</param>
    /// <param name="codepoint">Any Unicode scalar value.</param>
    public static bool Covers(SKTypeface typeface, int codepoint)
    {
        // A zero or negative codepoint carries no glyph need at all.
        if (codepoint <= 0)
            return true;

        // A lone surrogate is one half of a scalar rather than a character anyone draws, and
        // char.ConvertFromUtf32 throws on one, so it never counts as covered.
        if (codepoint is >= 0xD800 and <= 0xDFFF)
            return false;

        // The per-face memo is created on first ask; passing typeface as state keeps the factory
        // static, and GetOrAdd may probe the same codepoint twice under contention, which is
        // harmless since the answer is fixed.
        return Memo.GetValue(typeface, static _ => new()).GetOrAdd(codepoint, CoversUncached, typeface);
    }

    /// <summary>
    /// Glyph id 0 is notdef, so a codepoint mapped there counts as uncovered; the 12pt size has no
    /// effect on glyph lookup.
    /// </summary>
    private static bool CoversUncached(int codepoint, SKTypeface tf)
    {
        using SKFont probeFont = new(tf, 12f);

        // A supplementary codepoint becomes a surrogate pair, but only the first glyph id is
        // checked.
        var glyphs = probeFont.GetGlyphs(char.ConvertFromUtf32(codepoint));
        return glyphs.Length != 0 && glyphs[0] != 0;
    }

    /// <summary>
    /// Whether the glyph for U+0000 has a positive advance on <paramref name="typeface"/>.
    /// </summary>
    /// <param name="typeface">A face Skia handed out.</param>
    public static bool NullGlyphHasAdvance(SKTypeface typeface) =>
        NotdefAdvanceMemo.GetValue(typeface, static tf =>
        {
            using SKFont probeFont = new(tf, 1000f);

            // Looks up the glyph mapped to U+0000, which in most faces is notdef.
            var glyph = probeFont.GetGlyph(0);
            // Wraps the single glyph as a one-element span without allocating an array.
            ReadOnlySpan<ushort> notdef = new(in glyph);
            // A 1000pt probe keeps a small but real advance from rounding to zero.
            return new(probeFont.GetGlyphWidths(notdef)[0] > 0f);
        }).Value;
}
