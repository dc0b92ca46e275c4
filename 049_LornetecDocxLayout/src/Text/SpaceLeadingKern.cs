using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Model;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Text;

/// <summary>
/// Whole-run shaping in which glyphs that directly follow a space take their
/// positioning from a shaping without the legacy kern table, so no kern pair
/// reaches across a space (OpenType kern feature; ECMA-376 §17.3.2.19).
/// </summary>
internal static class SpaceLeadingKern
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ShapedRun Shape(ITextShaper shaper, string text, SKTypeface typeface, RunProperties style,
        TextDirection direction, bool legacyKernTable = false)
        => Drop(shaper.Shape(text, typeface, style.Font.Size, direction, style.Features, legacyKernTable,
            style.NonZeroFontVariation), text, () => ShapingContext.Shape(shaper, text, "", "", typeface, style,
            direction));

    /// <summary>
    /// Replace every glyph of <paramref name="kerned"/> that follows a space
    /// with the glyph <paramref name="unkerned"/>'s shaping produces at the
    /// same place.  A run with no such glyph yields the kerned result unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static ShapedRun Drop(ShapedRun kerned, string text, Func<ShapedRun> unkerned)
    {
        // Skips the second shaping entirely when no glyph follows a space.
        if (!HasSpaceBeforeGlyph(kerned.Glyphs, text))
            return kerned;
        var pristine = unkerned();
        var glyphs = new ShapedGlyph[kerned.Glyphs.Count];
        // Glyph i is matched to the text char its cluster starts at, so ligatures and surrogate
        // pairs keep the match; glyphs past the unkerned result's count keep their kerned form.
        for (var i = 0; i < glyphs.Length; i++)
            glyphs[i] = IsSpaceBeforeGlyph(kerned.Glyphs, text, i) && i < pristine.Glyphs.Count
                ? pristine.Glyphs[i] with { Clusters = kerned.Glyphs[i].Clusters }
                : kerned.Glyphs[i];
        // The run's advance is the sum of its glyphs, swapped ones included.
        return new([.. glyphs], glyphs.Sum(g => g.XAdvancePoints), text, kerned.Decorations);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool HasSpaceBeforeGlyph(IReadOnlyList<ShapedGlyph> glyphs, string text)
    {
        for (var i = 0; i < glyphs.Count; i++)
            if (IsSpaceBeforeGlyph(glyphs, text, i))
                return true;
        return false;
    }

    /// <summary>Glyph <paramref name="i"/> is a nonspace that directly follows a space.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool IsSpaceBeforeGlyph(IReadOnlyList<ShapedGlyph> glyphs, string text, int i)
        => i < glyphs.Count && glyphs[i].Clusters is var c && c > 0 && c < text.Length
           && char.IsWhiteSpace(text[c - 1])
           && !char.IsWhiteSpace(text[c]);
}
