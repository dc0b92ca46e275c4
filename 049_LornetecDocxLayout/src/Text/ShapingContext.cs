using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Model;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Text;

/// <summary>
/// Coalesces word-processor runs into one shaping unit so OpenType contextual
/// forming and cross-run mandatory ligatures see the text as Word composited
/// it (ECMA-376 §17.3.1.37).
/// </summary>
internal static class ShapingContext
{
    /// <summary>
    /// The number of characters of context kept on either side of a shaped
    /// span when the context is capped.
    /// </summary>
    internal const int MaxContextLength = 16;

    /// <summary>
    /// Whether glyphs of <paramref name="left"/> and <paramref name="right"/>
    /// may join across the run boundary: both runs carry text, shape alike and
    /// carry the same effects.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool JoinsAcross(RunProperties left, string leftText, RunProperties right, string rightText)
        => leftText.Length > 0 && rightText.Length > 0
           && ShapesAlike(left, right)
           && left.Effects == right.Effects;

    /// <summary>
    /// Whether glyph shapes of two runs are predictable: same family and one
    /// distinctly looked-up style (weight/slant, ECMA-376 <c>w:b</c>
    /// and <c>w:i</c>) with identical OpenType features.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool ShapesAlike(RunProperties a, RunProperties b) =>
        a.Kern == 0 && b.Kern == 0
        && a.Font.Family == b.Font.Family
        && a.Features == b.Features
        && a.Font.Weight == b.Font.Weight && a.Font.Slant == b.Font.Slant;

    /// <summary>
    /// Whether two runs are equal once their features and effects are ignored.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool InertlyEqual(RunProperties a, RunProperties b)
        => a with { Features = Features.Empty, Effects = TextEffects.None }
           == b with { Features = Features.Empty, Effects = TextEffects.None };

    /// <summary>
    /// The context-cap tail: the last <see cref="MaxContextLength"/> characters
    /// of <paramref name="text"/>, never splitting a surrogate pair (a leading
    /// low surrogate is dropped).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string Tail(string text)
    {
        var start = Math.Max(0, text.Length - MaxContextLength);
        // Cutting at start can leave the low half of a pair first; it is dropped, so the tail may
        // be 15 chars.
        return start > 0 && char.IsLowSurrogate(text[start]) ? text[(start + 1)..] : text[start..];
    }

    /// <summary>
    /// The context-cap head: the first <see cref="MaxContextLength"/>
    /// characters of <paramref name="text"/>, never splitting a surrogate pair
    /// (a trailing high surrogate is dropped; see <see cref="Tail"/>).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string Head(string text)
    {
        var end = Math.Min(text.Length, MaxContextLength);
        // A high surrogate as the last kept char would be cut from its low half, so the head may
        // be 15 chars.
        return end < text.Length && char.IsHighSurrogate(text[end - 1]) ? text[..(end - 1)] : text[..end];
    }

    /// <summary>
    /// Shape <paramref name="text"/> with its paragraph-order neighbours as
    /// context; long contexts are capped to a bounded tail/head unless
    /// Arabic/Syriac joining letters meet at the span's edges.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ShapedRun Shape(ITextShaper shaper, string text, string before, string after, SKTypeface typeface,
        RunProperties style, TextDirection direction, bool legacyKernTable = false)
    {
        // Contexts of up to 8 chars each are passed whole; joining letters at the span's edges or
        // touching the neighbours also keep full context so cursive joins are not lost.
        var direct = before.Length <= 8 && after.Length <= 8
                     || IsJoiningLetter(text, 0) && IsJoiningLetter(text, text.Length - 1)
                     || (IsJoiningLetter(before, before.Length - 1) || IsJoiningLetter(after, 0));
        var (joinedBefore, joinedAfter) =
            direct
                ? (before, after)
                : (ShapingContext.Tail(before), ShapingContext.Head(after));
        var shaped = shaper.Shape(text, joinedBefore, joinedAfter, typeface, style.Font.Size, direction,
            style.Features, legacyKernTable, style.NonZeroFontVariation);
        return shaped;
    }

    /// <summary>
    /// The slice <paramref name="lo"/>..<paramref name="hi"/> of <paramref name="shaped"/>.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static ShapedRun Slice(ShapedRun shaped, int lo, int hi) => new(
        [.. shaped.Glyphs.Skip(lo).Take(hi - lo)], shaped.Glyphs.Skip(lo).Take(hi - lo).Sum(g => g.XAdvancePoints),
        shaped.Text[lo..hi], shaped.Decorations);

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool IsJoiningLetter(string text, int index)
    {
        if (index < 0 || index >= text.Length) return false;
        // A lone UTF-16 unit is tested directly; the 0x600-0x74F range is a plain range check, not
        // a joining-type lookup.
        var c = Convert.ToUInt32(text[index]);
        // At the low half of a pair the full code point is tested; a lone low surrogate falls
        // through to the range check and is false.
        return char.IsLowSurrogate(text[index]) && index > 0 && char.IsHighSurrogate(text[index - 1])
            ? JoiningScript(char.ConvertToUtf32(text[index - 1], text[index]))
            : 0x600 <= c && c < 0x700 || 0x700 <= c && c < 0x750;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool JoiningScript(int cp) => 0x600 <= cp && cp < 0x700
                                          || 0x700 <= cp && cp < 0x750;
}
