namespace Lornetec.Utilities.NetStandard.Chars;

/// <summary>
/// Further characters and character classes on <see cref="CharCode"/> used by the Word comparer: the
/// single characters its encoded text is split on, quotation marks, bullets and invisible characters.
/// </summary>
public static class CharCodeText
{
    extension(CharCode)
    {
        /// <summary>Line feed; the comparer's paragraph end.</summary>
        public static char NewLine => '\n';

        /// <summary>Form feed; the comparer's end of a paragraph that carries a section break.</summary>
        public static char FormFeed => '\f';

        public static char Tab => '\t';

        public static char Space => ' ';

        public static char Dot => '.';

        /// <summary>Opening quotation marks (the counterparts of <see cref="CharCode.CloseQuotation"/>).</summary>
        public static char[] OpenQuotation => OpenQuotationChars;

        /// <summary>Apostrophe and the single quotation marks used as one.</summary>
        public static char[] Apostrophe => ApostropheChars;

        /// <summary>Characters that take no room on the page: zero-width spaces and joiners, direction marks, the byte order mark.</summary>
        public static char[] InvisibleChars => InvisibleCharacters;

        /// <summary>Filled round bullets, including the Symbol font bullet in the private use area.</summary>
        public static char[] FilledCircleBullets => FilledBullets;

        /// <summary>Hollow round bullets.</summary>
        public static char[] HollowCircleBullets => HollowBullets;

        /// <summary>The Unicode space separators (category Zs).</summary>
        public static char[] SpaceSeparators => SpaceSeparatorChars;
    }

    private static readonly char[] OpenQuotationChars = { '"', '\u201C', '\u201E', '\u00AB', '\u2039', '\u300C', '\u300E' };

    private static readonly char[] ApostropheChars = { '\'', '\u2018', '\u2019', '\u02BC' };

    private static readonly char[] InvisibleCharacters = { '\u200B', '\u200C', '\u200D', '\u200E', '\u200F', '\u2060', '\uFEFF' };

    private static readonly char[] FilledBullets = { '\u2022', '\u25CF', '\u2219', '\u26AB', '\u2981', '\uF0B7' };

    private static readonly char[] HollowBullets = { '\u25CB', '\u25E6', '\u26AA' };

    private static readonly char[] SpaceSeparatorChars =
    {
        ' ', '\u00A0', '\u1680', '\u2000', '\u2001', '\u2002', '\u2003', '\u2004', '\u2005', '\u2006',
        '\u2007', '\u2008', '\u2009', '\u200A', '\u202F', '\u205F', '\u3000'
    };
}
