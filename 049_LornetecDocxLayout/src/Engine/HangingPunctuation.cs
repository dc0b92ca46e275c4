namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Hanging punctuation for East Asian lines: a non-starting mark at the end of a line lets part of
/// its own advance continue past the right boundary, so the glyph body ends up flush with the
/// boundary. The trailing mark must sit at the very end of the text.
/// </summary>
internal static class HangingPunctuation
{
    /// <summary>
    /// Whether <paramref name="cp"/> may hang at a right line boundary: a non-starter from
    /// U+2E80 upward, except the ideographic iteration mark U+3005.
    /// </summary>
    public static bool CanHang(int cp) =>
        cp >= 0x2E80 && !IsIterationMark(cp) && EastAsianScript.IsNonStarter(cp);

    /// <summary>
    /// The ideographic iteration mark U+3005, which never hangs.
    /// </summary>
    private static bool IsIterationMark(int cp) => cp == 0x3005;

    /// <summary>
    /// Whether <paramref name="cp"/> is an ASCII mark that may hang: <c>,</c> or <c>.</c>.
    /// </summary>
    public static bool CanHangAscii(int cp) => cp is ',' or '.';

    /// <summary>
    /// UTF-16 code units of the trailing hangable character or surrogate pair, 0 when the
    /// text ends at a regular character.
    /// </summary>
    public static int TrailingHangLength(ReadOnlySpan<char> text)
    {
        if (text.Length == 0)
            return 0;
        char last = text[^1];
        // A complete surrogate pair is tested as one code point; a lone low surrogate falls
        // through and is tested as a single unit.
        if (char.IsLowSurrogate(last) && text.Length >= 2 && char.IsHighSurrogate(text[^2]))
            return CanHang(char.ConvertToUtf32(text[^2], last))
                ? 2
                : 0;
        return CanHang(last) ? 1 : 0;
    }

    /// <summary>
    /// UTF-16 code units of the trailing hangable ASCII mark ('.' and ','), 0 when the text does
    /// not end with one.
    /// </summary>
    public static int TrailingAsciiHangLength(ReadOnlySpan<char> text) =>
        text.Length > 0 && CanHangAscii(text[^1])
            ? 1
            : 0;

    /// <summary>
    /// Advance the text's trailing mark may spill past the boundary: 0 when the text ends in a
    /// reference mark or is empty; the ASCII marks count only when <paramref name="asciiClass"/>
    /// is set.
    /// </summary>
    public static double TrailingHangAdvance(
        string text, bool trailingIsReferenceMark, bool asciiClass, Func<string, double> measure)
    {
        if (trailingIsReferenceMark || text.Length == 0)
            return 0;
        int trailingHang = TrailingHangLength(text);
        // The ASCII marks are tried only when no East Asian mark hangs and asciiClass is set.
        if (trailingHang == 0 && asciiClass)
            trailingHang = TrailingAsciiHangLength(text);
        // The hang is the width lost by removing the trailing mark, floored at zero. Example: 100
        // for the whole text and 88 without the mark gives 12.
        return trailingHang == 0
            ? 0
            : Math.Max(0, measure(text) - measure(text[..^trailingHang]));
    }
}
