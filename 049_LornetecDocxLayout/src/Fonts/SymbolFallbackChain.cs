using System.Globalization;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// Decides which codepoints may be drawn from the symbol fallback families instead of the requested
/// face.
/// </summary>
internal static class SymbolFallbackChain
{
    /// <summary>
    /// Families carrying the fallback symbols — in preference order. Partial coverage is
    /// fine: the walk is per codepoint.
    /// </summary>
    private static readonly IReadOnlyList<string> FallbackFamilies = ["Cambria Math", "Segoe UI Symbol"];

    /// <summary>The ordered fallback families (a read-only view — no per-glyph copy).</summary>
    public static IReadOnlyList<string> Families => FallbackFamilies;

    /// <summary>
    /// True when <paramref name="codepoint"/> must keep its REQUESTED face: U+FFFD.
    /// </summary>
    public static bool KeepsRequestedFace(int codepoint) => codepoint == 0xFFFD;

    /// <summary>
    /// True when <paramref name="typeface"/> has a glyph at U+F020, the base of the
    /// symbol-encoded private-use range. Detection is cmap coverage, not the family string.
    /// </summary>
    public static bool IsSymbolEncoded(SKTypeface typeface) =>
        FontCoverage.Covers(typeface, 0xF020);

    /// <summary>
    /// True when the symbol fallback face should stand in for <paramref name="codepoint"/>:
    /// a non-surrogate BMP punctuation, mark or symbol character that is neither U+FFFD nor
    /// an emoji-presentation character.
    /// </summary>
    public static bool Applies(int codepoint)
    {
        // Only non-surrogate BMP scalar values are considered.
        if (codepoint is <= 0 or (>= 0xD800 and <= 0xDFFF) or > 0xFFFF)
            return false;
        // U+FFFD stays in the requested face so a replacement mark shows where the original font
        // failed.
        if (KeepsRequestedFace(codepoint))
            return false;
        // GENERAL category: letters, digits, marks, separators, control/format characters,
        // private-use and unassigned codepoints render from their own face — only
        // punctuation and symbols reach the fallback.
        UnicodeCategory Category = CharUnicodeInfo.GetUnicodeCategory(codepoint);
        // Only punctuation and symbol categories fall through this test; everything else keeps its
        // own face.
        if (Category is
            UnicodeCategory.UppercaseLetter or UnicodeCategory.LowercaseLetter
            or UnicodeCategory.TitlecaseLetter or UnicodeCategory.ModifierLetter
            or UnicodeCategory.OtherLetter or UnicodeCategory.NonSpacingMark
            or UnicodeCategory.SpacingCombiningMark or UnicodeCategory.EnclosingMark
            or UnicodeCategory.DecimalDigitNumber or UnicodeCategory.LetterNumber
            or UnicodeCategory.SpaceSeparator or UnicodeCategory.LineSeparator
            or UnicodeCategory.ParagraphSeparator or UnicodeCategory.Control
            or UnicodeCategory.Format or UnicodeCategory.Surrogate
            or UnicodeCategory.PrivateUse or UnicodeCategory.OtherNotAssigned)
        {
            return false;
        }
        // Emoji-presentation characters are excluded last so they are left to a colour emoji face
        // rather than a monochrome symbol glyph.
        return !IsEmojiPresentation(codepoint);
    }

    /// <summary>
    /// The BMP characters that default to emoji presentation; they never divert to the
    /// symbol fallback faces.
    /// </summary>
    private static bool IsEmojiPresentation(int codepoint)
    {
        // Single BMP ranges only; astral emoji never reach here because Applies rejects codepoints
        // above U+FFFF.
        return codepoint is (>= 0x231A and <= 0x231B) or (>= 0x23E9 and <= 0x23EC) or 0x23F0 or 0x23F3
            or (>= 0x25FD and <= 0x25FE) or (>= 0x2614 and <= 0x2615) or (>= 0x2648 and <= 0x2653)
            or 0x267F or 0x2693 or 0x26A1 or (>= 0x26AA and <= 0x26AB) or (>= 0x26BD and <= 0x26BE)
            or (>= 0x26C4 and <= 0x26C5) or 0x26CE or 0x26D4 or 0x26EA or (>= 0x26F2 and <= 0x26F3)
            or 0x26F5 or 0x26FA or 0x26FD or 0x2705 or (>= 0x270A and <= 0x270B) or 0x2728
            or 0x274C or 0x274E or (>= 0x2753 and <= 0x2755) or 0x2757 or (>= 0x2795 and <= 0x2797)
            or 0x27B0 or 0x27BF or (>= 0x2B1B and <= 0x2B1C) or 0x2B50 or 0x2B55;
    }
}
