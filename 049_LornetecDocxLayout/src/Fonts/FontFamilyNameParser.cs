using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// Parses a requested family name into its name vocabulary: the width qualifier
/// ('Narrow', 'Condensed', 'Expanded', ...) and the trailing named-weight qualifier
/// ('Medium', 'Semibold', 'Black', ...), each returned with the remaining base family.
/// </summary>
internal static class FontFamilyNameParser
{
    /// <summary>
    /// Splits a width qualifier off a family name, wherever it appears, trying the token
    /// lists in order (so 'Extra Condensed' peels whole rather than leaving 'Extra' attached
    /// to its base). Returns the width and the base family name with its spacing collapsed;
    /// with no token the input comes back untouched at <see cref="SKFontStyleWidth.Normal"/>.
    /// </summary>
    internal static (SKFontStyleWidth Width, string BaseFamily) ParseWidth(string family)
    {
        foreach ((string[] tokens, SKFontStyleWidth width) in WidthTokens)
            foreach (string token in tokens)
            {
                int at = family.IndexOf(token, StringComparison.OrdinalIgnoreCase);
                if (at < 0) continue;

                // The token can sit anywhere, even inside a word, because IndexOf is used;
                // 'narrow' inside a longer word would also be taken out.
                string stripped = family[..at] + family[(at + token.Length)..];
                // Spaces are collapsed after removal, so 'Foo Extra Condensed Bold' becomes 'Foo
                // Bold' rather than keeping a double space.
                string baseFamily = string.Join(' ',
                    stripped.Split(null as char[], StringSplitOptions.RemoveEmptyEntries));
                return (width, baseFamily);
            }

        return (SKFontStyleWidth.Normal, family);
    }

    // Standard named weight grades, tried in order; a token only peels when it ends the
    // name and leaves a non-empty base family behind.
    private static readonly (string[] Tokens, SKFontStyleWeight Weight)[] WeightTokens =
    [
        (["extra bold", "extrabold", "ultra bold", "ultrabold"], SKFontStyleWeight.ExtraBold),
        (["extra light", "extralight", "ultra light", "ultralight"], SKFontStyleWeight.ExtraLight),
        (["semi bold", "semibold", "demi bold", "demibold"], SKFontStyleWeight.SemiBold),
        (["semi light", "semilight"], (SKFontStyleWeight)350),
        (["black"], SKFontStyleWeight.Black),
        (["heavy"], SKFontStyleWeight.Black),
        (["medium"], SKFontStyleWeight.Medium),
        (["thin"], SKFontStyleWeight.Thin),
    ];

    /// <summary>
    /// Splits a trailing named-weight qualifier off a family name. Returns the weight and
    /// the base family, or a null weight and the untouched name when no qualifier peels.
    /// </summary>
    internal static (SKFontStyleWeight? Weight, string BaseFamily) ParseWeight(string family)
    {
        foreach ((string[] tokens, SKFontStyleWeight weight) in WeightTokens)
            foreach (string token in tokens)
            {
                if (!TryStripTrailingWeight(family, token, out string baseFamily)) continue;

                return (weight, baseFamily);
            }

        return (null, family);
    }

    // Space- or dash-separated trailing token with a non-empty base: 'Darling Medium',
    // 'Source Sans Pro-Medium' peel; 'MediumBold', 'Papyrus' untouched.
    private static bool TryStripTrailingWeight(string family, string token, out string baseFamily)
    {
        baseFamily = string.Empty;
        // The length check guarantees at least one character before the token, which makes the
        // separator index below valid.
        if (family.Length <= token.Length
            || !family.EndsWith(token, StringComparison.OrdinalIgnoreCase)) return false;

        // The character just ahead of the token; only a space or dash there counts as a word
        // boundary.
        int boundary = family.Length - token.Length - 1;
        char sep = family[boundary];
        switch (sep)
        {
            case ' ': case '-':
                string rest = family[..boundary];
                baseFamily = string.Join(' ', rest.Split(null as char[],
                    StringSplitOptions.RemoveEmptyEntries));
                // A base made only of separators collapses to empty, so for example ' Medium' does
                // not peel.
                return baseFamily.Length > 0;
            default:
                return false;
        }
    }

    // Ordered: compound qualifiers before the plain 'condensed'/'expanded' they contain.
    private static readonly (string[] Tokens, SKFontStyleWidth Width)[] WidthTokens =
    [
        (["ultra condensed", "ultracondensed"], SKFontStyleWidth.UltraCondensed),
        (["extra condensed", "extracondensed"], SKFontStyleWidth.ExtraCondensed),
        (["semi condensed", "semicondensed"], SKFontStyleWidth.SemiCondensed),
        (["condensed", "narrow"], SKFontStyleWidth.Condensed),
        (["ultra expanded", "ultraexpanded"], SKFontStyleWidth.UltraExpanded),
        (["extra expanded", "extraexpanded"], SKFontStyleWidth.ExtraExpanded),
        (["semi expanded", "semiexpanded"], SKFontStyleWidth.SemiExpanded),
        (["expanded"], SKFontStyleWidth.Expanded),
    ];
}
