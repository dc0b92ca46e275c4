using System.Collections.Concurrent;
using Lornetec.Docx.Layout.Engine;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// Matches document-requested font families to typefaces available on the host using
/// SkiaSharp's <c>SKFontManager</c>, caching each resolution per family and style.
/// </summary>
/// <remarks>
/// <para>Pipeline:</para>
/// <list type="number">
/// <item>Installed face by exact requested name (<see cref="InstalledFaceSearch"/>), then
///   the substitution table's candidates (<see cref="FontSubstitutionTable"/>).</item>
/// <item>PostScript-suffix normalization
///   (<see cref="PostScriptFontName.NormalizePostScriptName"/>), retried against installed
///   faces and substitutes.</item>
/// <item>Generic platform fallback at the requested weight.</item>
/// </list>
/// </remarks>
internal sealed class FontResolver
{
    private readonly SKFontManager _fontManager = SKFontManager.Default;

    /// <summary>
    /// Lazy wrappers make sure each resolution runs once even when GetOrAdd races on several
    /// threads.
    /// </summary>
    private readonly ConcurrentDictionary<(string Family, bool Bold, bool Italic), Lazy<ResolvedFont>> _cache = new();

    /// <summary>
    /// Per-codepoint fallbacks are cached apart from the main cache because many characters share
    /// one family.
    /// </summary>
    private readonly ConcurrentDictionary<(string Family, bool Bold, bool Italic, int Codepoint), Lazy<ResolvedFont>> _characterCache = new();

    /// <summary>Static view of the substitution table; forwards to <see cref="FontSubstitutionTable"/>.</summary>
    internal static IReadOnlyDictionary<string, string[]> SubstitutionTable => FontSubstitutionTable.Table;

    /// <summary>Forwards to <see cref="FontSubstitutionTable.SubstitutesFor"/>.</summary>
    internal static IReadOnlyList<string> SubstitutesFor(string family) =>
        FontSubstitutionTable.SubstitutesFor(family);

    /// <summary>Forwards to <see cref="FontFamilyNameParser.ParseWidth"/>.</summary>
    internal static (SKFontStyleWidth Width, string BaseFamily) ParseWidth(string family) =>
        FontFamilyNameParser.ParseWidth(family);

    /// <summary>Forwards to <see cref="FontFamilyNameParser.ParseWeight"/>.</summary>
    internal static (SKFontStyleWeight? Weight, string BaseFamily) ParseWeight(string family) =>
        FontFamilyNameParser.ParseWeight(family);

    /// <summary>Forwards to <see cref="PostScriptFontName.NormalizePostScriptName"/>.</summary>
    internal static (string Family, bool Bold, bool Italic) NormalizePostScriptName(
        string family, bool bold, bool italic) =>
        PostScriptFontName.NormalizePostScriptName(family, bold, italic);

    /// <summary>Forwards to <see cref="PostScriptFontName.TryParsePostScriptStyle"/>.</summary>
    internal static bool TryParsePostScriptStyle(string suffix, out bool bold, out bool italic) =>
        PostScriptFontName.TryParsePostScriptStyle(suffix, out bold, out italic);

    /// <summary>Forwards to <see cref="FontFamilyNameMatcher.AcceptGenuineMatch"/>.</summary>
    internal static SKTypeface? AcceptGenuineMatch(SKTypeface? typeface, string family,
        SKFontStyleWidth requestedWidth, bool requireWidthMatch = false) =>
        FontFamilyNameMatcher.AcceptGenuineMatch(typeface, family, requestedWidth,
            requireWidthMatch);

    /// <summary>Forwards to <see cref="FontFamilyNameMatcher.TryStripLightToken"/>.</summary>
    internal static bool TryStripLightToken(string family, out string baseName) =>
        FontFamilyNameMatcher.TryStripLightToken(family, out baseName);

    /// <summary>Forwards to <see cref="FontFamilyNameMatcher.IsNearNamedWeight"/>.</summary>
    internal static bool IsNearNamedWeight(int actual, SKFontStyleWeight named) =>
        FontFamilyNameMatcher.IsNearNamedWeight(actual, named);

    public ResolvedFont Resolve(string family, bool bold, bool italic)
    {
        if (string.IsNullOrWhiteSpace(family))
        {
            // Blank requests share one cached default face per style. A whitespace-only
            // name gets a copy of that face carrying the name it was asked for.
            ResolvedFont cached = _cache.GetOrAdd((string.Empty, bold, italic),
                _ => new Lazy<ResolvedFont>(() =>
                {
                    FaceMatch m = MatchDefaultChain(FontStyle(bold, italic));
                    return new ResolvedFont(m.Typeface, string.Empty, bold, italic)
                    { SynthesizeBold = m.SynthesizeBold };
                })).Value;
            if (!string.IsNullOrEmpty(family))
            {
                // The shared cached face is copied before the name is set, so the cached entry
                // keeps its empty name.
                ResolvedFont rebased = cached with { RequestedFamily = family };
                return rebased;
            }
            return cached;
        }

        var key = (family, bold, italic);
        return _cache.GetOrAdd(key, _ => new Lazy<ResolvedFont>(() =>
        {
            SKFontStyleWidth width = ParseWidth(family).Width;
            SKFontStyle requested = FontStyle(bold, italic, width);

            // Installed face by name, then the substitution table's candidates.
            FaceMatch? match = InstalledFaceSearch.Match(family, bold, italic)
                               ?? MatchSubstitutes(family, requested);
            bool resolvedBold = bold;
            bool resolvedItalic = italic;
            SKFontStyle fallbackStyle = requested;

            if (match is null)
            {
                // PostScript-style suffixes ('-Bold', '-Italic', ...) folded into the style.
                (string psFamily, bool psBold, bool psItalic) =
                    NormalizePostScriptName(family, bold, italic);
                // The PostScript retry runs only when normalizing changed the name or style, so an
                // unchanged name is not searched twice.
                if (!string.Equals(psFamily, family, StringComparison.Ordinal) || psBold != bold
                    || psItalic != italic)
                {
                    SKFontStyle psStyle = FontStyle(psBold, psItalic, ParseWidth(psFamily).Width);
                    match = InstalledFaceSearch.Match(psFamily, psBold, psItalic)
                            ?? MatchSubstitutes(psFamily, psStyle);
                    // Fallback and the reported style follow the normalized style, so 'Foo-Bold'
                    // reports bold even when it ends on the default face.
                    fallbackStyle = psStyle;
                    resolvedBold = psBold;
                    resolvedItalic = psItalic;
                }
            }

            if (match is { } found)
                return new ResolvedFont(found.Typeface, family, resolvedBold, resolvedItalic)
                { SynthesizeBold = found.SynthesizeBold };

            FaceMatch fallback = MatchDefaultChain(fallbackStyle);
            return new ResolvedFont(fallback.Typeface, family, resolvedBold, resolvedItalic)
            { SynthesizeBold = fallback.SynthesizeBold };
        })).Value;
    }

    /// <summary>
    /// Resolves against installed faces only - by exact name, then by the PostScript-suffix
    /// normalized name. Returns null when neither is installed.
    /// </summary>
    public ResolvedFont? ResolveInstalled(string family, bool bold, bool italic)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(family);

        if (InstalledFaceSearch.Match(family, bold, italic) is { } installed)
            return new ResolvedFont(installed.Typeface, family, bold, italic)
            { SynthesizeBold = installed.SynthesizeBold };

        (string psFamily, bool psBold, bool psItalic) =
            NormalizePostScriptName(family, bold, italic);
        if ((!string.Equals(psFamily, family, StringComparison.Ordinal) || psBold != bold
                || psItalic != italic)
            && InstalledFaceSearch.Match(psFamily, psBold, psItalic) is { } psInstalled)
            return new ResolvedFont(psInstalled.Typeface, family, psBold, psItalic)
            { SynthesizeBold = psInstalled.SynthesizeBold };

        return null;
    }

    /// <summary>
    /// Resolves the requested face, falling back to a face that covers <paramref name="codepoint"/>
    /// when the requested one does not.
    /// </summary>
    public ResolvedFont ResolveForCharacter(string family, bool bold, bool italic, int codepoint)
    {
        ResolvedFont primary = Resolve(family, bold, italic);
        // A codepoint of zero or below, one that keeps the requested face, or one the primary
        // covers returns the primary without touching the character cache.
        if (codepoint <= 0
            || SymbolFallbackChain.KeepsRequestedFace(codepoint)
            || FontCoverage.Covers(primary.Typeface, codepoint))
            return primary;

        return _characterCache.GetOrAdd((family, bold, italic, codepoint),
            _ => new Lazy<ResolvedFont>(() =>
                ResolveCharacterFallback(family, bold, italic, codepoint, primary))).Value;
    }

    /// <summary>
    /// Fallback order: symbol families, the East Asian default, then Skia within the family, then
    /// any family, and last the primary.
    /// </summary>
    private ResolvedFont ResolveCharacterFallback(
        string family, bool bold, bool italic, int codepoint, ResolvedFont primary)
    {
        SKFontStyleWidth width = ParseWidth(family).Width;
        SKFontStyle style = FontStyle(bold, italic, width);

        // Symbol codepoints: the installed symbol families, in order.
        if (SymbolFallbackChain.Applies(codepoint)
            && !SymbolFallbackChain.IsSymbolEncoded(primary.Typeface))
        {
            foreach (string symbolFamily in SymbolFallbackChain.Families)
            {
                ResolvedFont? symbol = ResolveInstalled(symbolFamily, bold, italic);
                if (symbol is not null && FontCoverage.Covers(symbol.Typeface, codepoint))
                    return new ResolvedFont(symbol.Typeface, family, bold, italic)
                    { SynthesizeBold = symbol.SynthesizeBold };
            }
        }

        // East Asian codepoints: the platform's East Asian default family.
        if (EastAsianScript.IsEastAsian(codepoint))
        {
            string? eastAsianFamily = PlatformFontDefaults.EastAsianFallbackFamily;
            if (eastAsianFamily != null)
            {
                // This goes through Resolve, so the East Asian family is cached and can itself
                // fall back to the default chain.
                ResolvedFont? eastAsian = Resolve(eastAsianFamily, bold, italic);
                if (eastAsian is not null && FontCoverage.Covers(eastAsian.Typeface, codepoint))
                    return new ResolvedFont(eastAsian.Typeface, family, bold, italic)
                    { SynthesizeBold = eastAsian.SynthesizeBold };
            }
        }

        // Skia's own character fallback, first within the requested family, then anywhere.
        SKTypeface? matched = _fontManager.MatchCharacter(family, style, null, codepoint)
                              ?? _fontManager.MatchCharacter(null, style, null, codepoint);
        if (matched is null)
            return primary;

        FaceMatch accepted = SimulatedBoldGuard.AcceptAtRequestedWeight(matched, bold);
        return new ResolvedFont(accepted.Typeface, family, bold, italic)
        { SynthesizeBold = accepted.SynthesizeBold };
    }

    private FaceMatch? MatchSubstitutes(string family, SKFontStyle style) =>
        MatchSubstituteCandidates(SubstitutesFor(family), style);

    internal FaceMatch? MatchSubstituteCandidates(IReadOnlyList<string> candidates, SKFontStyle style) =>
        InstalledFaceSearch.MatchFirstAvailable(candidates, style);

    /// <summary>
    /// Last rung: the platform's generic fallback family, then Skia's default family, then the
    /// first family the host enumerates, and finally <c>SKTypeface.Default</c>.
    /// </summary>
    private FaceMatch MatchDefaultChain(SKFontStyle style)
    {
        // SemiBold 600 and above counts as bold here, which decides whether bold is synthesized on
        // the fallback face.
        bool bold = style.Weight >= (int)SKFontStyleWeight.SemiBold;

        string? generic = PlatformFontDefaults.GenericFallbackFamily;
        if (generic != null && _fontManager.MatchFamily(generic, style) is { } genericFace)
            return SimulatedBoldGuard.AcceptAtRequestedWeight(genericFace, bold);

        if (_fontManager.MatchFamily(null, style) is { } platformFace)
            return SimulatedBoldGuard.AcceptAtRequestedWeight(platformFace, bold);

        string? enumerated = PlatformFontDefaults.FirstEnumeratedFamily(null);
        if (enumerated != null && _fontManager.MatchFamily(enumerated, style) is { } enumeratedFace)
            return SimulatedBoldGuard.AcceptAtRequestedWeight(enumeratedFace, bold);

        // The final rung always returns a face, so Resolve never returns null.
        return new FaceMatch(SKTypeface.Default,
            SimulatedBoldGuard.NeedsSyntheticBold(SKTypeface.Default, bold));
    }

    private static SKFontStyle FontStyle(bool bold, bool italic,
        SKFontStyleWidth width = SKFontStyleWidth.Normal) =>
        FontFamilyNameMatcher.ToStyle(bold, italic, width);
}
