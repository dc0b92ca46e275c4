using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// Bridges the pure name vocabulary (<see cref="FontFamilyNameParser"/>) to the installed
/// font faces and the cloud font index: genuine-family matching, width variants, and the
/// Light / named-weight / style-token variants of a family name.
/// </summary>
internal static class FontFamilyNameMatcher
{
    private static readonly SKFontManager FontManager = SKFontManager.Default;
    private static readonly CloudFontIndex CloudFonts = CloudFontIndex.Default;

    /// <summary>
    /// Matches <paramref name="family"/> at <paramref name="style"/> and keeps the result only
    /// when <see cref="AcceptGenuineMatch"/> accepts it.
    /// </summary>
    internal static SKTypeface? MatchGenuine(
        string family, SKFontStyleWidth requestedWidth, SKFontStyle style,
        bool requireWidthMatch = false)
    {
        SKTypeface? typeface = FontManager.MatchFamily(family, style);
        return AcceptGenuineMatch(typeface, family, requestedWidth, requireWidthMatch);
    }

    /// <summary>
    /// Accepts a matched face when it is the requested family (and, if required, has the
    /// requested width), or when a non-normal width was requested and the face has exactly
    /// that width. A rejected face is disposed.
    /// </summary>
    internal static SKTypeface? AcceptGenuineMatch(
        SKTypeface? typeface, string family, SKFontStyleWidth requestedWidth,
        bool requireWidthMatch = false)
    {
        if (typeface is null) return null;
        bool widthOk = typeface.FontStyle.Width == (int)requestedWidth;
        // A non-normal width request accepts a face of exactly that width even under another
        // family name, so 'Arial Narrow' can land on a face named differently.
        bool helperOk = requestedWidth != SKFontStyleWidth.Normal && widthOk;
        if ((string.Equals(typeface.FamilyName, family, StringComparison.OrdinalIgnoreCase)
             && (!requireWidthMatch || widthOk))
            || helperOk)
            return typeface;

        // Only rejected faces are disposed here; an accepted face passes to the caller, who then
        // owns it.
        typeface.Dispose();
        return null;
    }

    /// <summary>
    /// Matches the width-stripped base family at the requested width, requiring the width to
    /// match. Returns null for a normal width or when there is no distinct base family.
    /// </summary>
    internal static SKTypeface? MatchWidthVariant(
        string family, string? baseFamily, SKFontStyleWidth width, SKFontStyle style)
    {
        // Normal width is covered by the genuine match, and a base equal to the family would only
        // repeat it.
        if (width == SKFontStyleWidth.Normal
            || string.IsNullOrWhiteSpace(baseFamily)
            || baseFamily.Equals(family, StringComparison.OrdinalIgnoreCase))
            return null;

        return MatchGenuine(baseFamily, width, style, requireWidthMatch: true);
    }

    /// <summary>
    /// Peels a ' Light' or '-Light' qualifier, returning the remainder; false when the
    /// qualifier is absent or leaves no family name behind.
    /// </summary>
    internal static bool TryStripLightToken(string family, out string baseName)
    {
        return TryStripTrailingToken(family, " Light", out baseName)
               || TryStripTrailingToken(family, "-Light", out baseName);
    }

    private static bool TryStripTrailingToken(string family, string token, out string baseName)
    {
        baseName = string.Empty;
        // The last occurrence is used, so 'Light Sans Light' strips the trailing token and keeps
        // 'Light Sans'.
        int at = family.LastIndexOf(token, StringComparison.OrdinalIgnoreCase);
        int tail = at + token.Length;
        // The token must end the name or be followed by whitespace, so 'Lightning' or 'X-Lighter'
        // is not treated as a Light qualifier.
        if (at < 0 || (tail < family.Length && !char.IsWhiteSpace(family[tail]))) return false;

        // Text after the token is kept and the result trimmed, so 'Foo Light Italic' becomes 'Foo
        // Italic'.
        string stripped = (family[..at] + family[tail..]).Trim();
        if (stripped.Length == 0) return false;

        baseName = stripped;
        return true;
    }

    /// <summary>
    /// '&lt;Base&gt; Light' / '&lt;Base&gt;-Light': an installed face of the base family at a
    /// genuine weight 300, else the cloud font index's answer for the base family at weight 300.
    /// </summary>
    internal static FaceMatch? MatchLightVariant(string family, bool bold, bool italic)
    {
        if (!TryStripLightToken(family, out string baseName)) return null;

        var style = new SKFontStyle(300, (int)SKFontStyleWidth.Normal,
            italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);

        SKTypeface? installed = FontManager.MatchFamily(baseName, style);
        if (installed is not null
            && string.Equals(installed.FamilyName, baseName, StringComparison.OrdinalIgnoreCase)
            && installed.FontStyle.Weight == (int)SKFontStyleWeight.Light)
        {
            // Bold passes straight through as the synthesize flag, because a weight-300 face never
            // carries bold itself.
            return new FaceMatch(installed, bold);
        }
        // A face that fails the test is released before the cloud index is tried.
        installed?.Dispose();

        if (CloudFonts.Match(baseName, style) is { } cloud)
            return new FaceMatch(cloud, bold);

        return null;
    }

    /// <summary>
    /// '&lt;Base&gt; &lt;Named Weight&gt;' (Medium, Semibold, Black, ...): an installed face of
    /// the base family within 100 weight units of the named weight (and of the requested width
    /// when one was named), else the cloud font index's answer under the same weight test.
    /// </summary>
    internal static FaceMatch? MatchNamedWeightVariant(string family, bool bold, bool italic)
    {
        (SKFontStyleWeight? named, string baseFamily) =
            FontFamilyNameParser.ParseWeight(family);
        if (named is null) return null;

        (SKFontStyleWidth width, baseFamily) = FontFamilyNameParser.ParseWidth(baseFamily);

        // The width token is parsed out of the base too, so 'Foo Condensed Medium' asks for family
        // 'Foo' at condensed width and weight 500.
        var style = new SKFontStyle((int)named!.Value, (int)width,
            italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);

        SKTypeface? installed = FontManager.MatchFamily(baseFamily, style);
        if (installed is not null
            && string.Equals(installed.FamilyName, baseFamily, StringComparison.OrdinalIgnoreCase)
            && IsNearNamedWeight(installed.FontStyle.Weight, named.Value)
            && (width == SKFontStyleWidth.Normal || installed.FontStyle.Width == (int)width))
        {
            return new FaceMatch(installed,
                SimulatedBoldGuard.NeedsSyntheticBold(installed, bold));
        }
        installed?.Dispose();

        if (CloudFonts.Match(baseFamily, style) is { } cloud
            && IsNearNamedWeight(cloud.FontStyle.Weight, named.Value))
        {
            return new FaceMatch(cloud,
                SimulatedBoldGuard.NeedsSyntheticBold(cloud, bold));
        }

        return null;
    }

    /// <summary>
    /// Inclusive tolerance of 100: named SemiBold 600 accepts faces from 500 through 700, so a Bold
    /// 700 face counts as SemiBold.
    /// </summary>
    internal static bool IsNearNamedWeight(int actual, SKFontStyleWeight named)
        => Math.Abs(actual - (int)named) <= 100;

    /// <summary>
    /// '&lt;Base&gt; Bold', '&lt;Base&gt; Italic' and similar style tokens: the token adds its
    /// bold/italic intent, any width qualifier in the base is honoured, and the base family is
    /// matched genuinely, then through its width variant. Only the first matching token is tried.
    /// </summary>
    internal static FaceMatch? MatchWeightTokenVariant(string family, bool bold, bool italic)
    {
        foreach ((string Token, bool BoldIntent, bool ItalicIntent) token in WeightTokens)
        {
            if (!family.EndsWith(token.Token, StringComparison.OrdinalIgnoreCase)) continue;

            // The token is removed by its length and trailing spaces are trimmed; an empty
            // remainder means the name was only a style word.
            string baseFamily = family[..^token.Token.Length].TrimEnd();
            if (baseFamily.Length == 0) return null;

            // The token's intent is added to the caller's flags and never clears them, so an
            // italic request stays italic under ' Bold'.
            bool wantBold = bold || token.BoldIntent;
            bool wantItalic = italic || token.ItalicIntent;
            (SKFontStyleWidth width, string nameFamily) =
                FontFamilyNameParser.ParseWidth(baseFamily);

            SKFontStyle requested = ToStyle(wantBold, wantItalic, width);

            // Width must match only when the name carried a width token; the width variant then
            // retries the width-stripped family.
            SKTypeface? matched =
                MatchGenuine(baseFamily, width, requested,
                    requireWidthMatch: width != SKFontStyleWidth.Normal)
                ?? MatchWidthVariant(baseFamily, nameFamily, width, requested);

            if (matched is not null)
                return SimulatedBoldGuard.AcceptAtRequestedWeight(matched, wantBold);

            // The first token that matches ends the search even when no face is found, so a
            // shorter token is never tried after a longer one.
            return null;
        }

        return null;
    }

    // Combined tokens ahead of their single parts, so ' Bold Italic' is not read as ' Italic'.
    private static readonly (string Token, bool BoldIntent, bool ItalicIntent)[] WeightTokens =
    [
        (" Bold Italic", true, true),
        (" Bold Oblique", true, true),
        (" Bold", true, false),
        (" Italic", false, true),
        (" Oblique", false, true)
    ];

    internal static SKFontStyle ToStyle(bool bold, bool italic,
        SKFontStyleWidth width = SKFontStyleWidth.Normal)
        => new(bold ? (int)SKFontStyleWeight.Bold : (int)SKFontStyleWeight.Normal,
            (int)width,
            italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);
}
