namespace Lornetec.Utilities.NetStandard.Chars;

/// <summary>Further character classes on <see cref="CharCode"/>: bullet-point detection and paragraph separators.</summary>
public static class CharCodeBulletPoints
{
    extension(CharCode)
    {
        /// <summary>Characters that end a paragraph in extracted text: carriage return, line feed, paragraph separator.</summary>
        public static char[] ParagraphSeparators => ParagraphSeparatorChars;

        /// <summary>Asterisk characters, each as a one-character string.</summary>
        public static string[] Asterisks => AsteriskCodes;

        /// <summary>Ballot boxes and ballot crosses (check-box glyphs, not bullets).</summary>
        public static string[] Ballots => BallotCodes;

        /// <summary>Code points that are bullets in any font.</summary>
        public static string[] BulletPointCodes => BulletCodes;

        /// <summary>
        /// Latin characters that symbol fonts draw as bullets (Wingdings 'l' is a disc, 'n' a square,
        /// 'q' a box, 'v' a diamond, 'Ø' an arrowhead, '§' a small square, 'ü' a tick; 'o' is the
        /// hollow bullet of Courier New lists).
        /// </summary>
        public static string[] LatinBulletPointExceptions => LatinExceptions;

        /// <summary>Lower-case names of the symbol fonts whose glyphs lists use as bullets.</summary>
        public static string[] BulletPointFonts => BulletFonts;

        /// <summary>
        /// True for a code point whose glyph depends on the font: a single Basic Latin or Latin-1
        /// character that is not whitespace (symbol fonts map these onto pictographs).
        /// </summary>
        public static bool IsContextDependentCodePoint(string codePoint) =>
            codePoint.Length == 1 && codePoint[0] < '\u0100' && !char.IsWhiteSpace(codePoint[0]);

        /// <summary>True for a character in the Unicode private use area (U+E000..U+F8FF).</summary>
        public static bool IsUnicodePrivateUse(char character) => character >= '\uE000' && character <= '\uF8FF';
    }

    private static readonly char[] ParagraphSeparatorChars = { '\r', '\n', '\u2029' };

    private static readonly string[] AsteriskCodes = { "*", "\u2217", "\u204E", "\u2731", "\u066D", "\uFF0A" };

    private static readonly string[] BallotCodes = { "\u2610", "\u2611", "\u2612", "\u2717", "\u2718" };

    private static readonly string[] BulletCodes =
    {
        "\u2022", "\u2023", "\u2043", "\u2219", "\u00B7", "\u25E6", "\u25AA", "\u25AB", "\u25A0", "\u25A1",
        "\u25CF", "\u25CB", "\u25BA", "\u25C6", "\u2666", "\u2756", "\u27A2", "\u27A4", "\u2713", "\u2714",
        "\uF0B7", "\uF0A7", "\uF076", "\uF0D8", "\uF0FC", "\uF06C", "\uF06E",
    };

    private static readonly string[] LatinExceptions = { "o", "l", "n", "q", "v", "w", "\u00D8", "\u00A7", "\u00FC" };

    private static readonly string[] BulletFonts = { "symbol", "wingdings", "wingdings 2", "wingdings 3", "webdings", "zapfdingbats" };
}
