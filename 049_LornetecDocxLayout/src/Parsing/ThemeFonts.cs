using System;
using System.Linq;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Fonts;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// A document's theme font scheme, resolved.
///
/// A scheme names two slots. The <em>minor</em> typeface is what normal body
/// text is set in. The <em>major</em> typeface is the one the heading styles
/// point at.
///
/// It keeps one typeface per script for each slot: the Latin one that is
/// usually the whole answer, an East-Asian one, and one for Bidi, with
/// fallbacks for the East-Asian and complex-script slots.
/// </summary>
internal sealed class ThemeFonts
{
    private readonly string? _minorLatin;
    private readonly string? _majorLatin;
    private readonly string? _minorEastAsian;
    private readonly string? _majorEastAsian;
    private readonly string? _minorBidi;
    private readonly string? _majorBidi;
    private readonly string? _eastAsianFallback;
    private readonly string? _complexScriptFallback;

    public ThemeFonts(
        string? minorLatin,
        string? majorLatin,
        string? minorEastAsian,
        string? majorEastAsian,
        string? minorBidi = null,
        string? majorBidi = null,
        string? eastAsianFallback = null,
        string? complexScriptFallback = null)
    {
        _minorLatin = minorLatin;
        _majorLatin = majorLatin;
        _minorEastAsian = minorEastAsian;
        _majorEastAsian = majorEastAsian;
        _minorBidi = minorBidi;
        _majorBidi = majorBidi;
        _eastAsianFallback = eastAsianFallback;
        _complexScriptFallback = complexScriptFallback;
    }

    /// <summary>
    /// Take the scheme from a theme part.
    ///
    /// A missing theme or scheme is not an error: the slots stay empty and
    /// the platform's East Asian family and Times New Roman serve as the
    /// fallbacks.
    /// </summary>
    public static ThemeFonts From(ThemePart? themePart, Settings? settings = null)
    {
        // Any link missing from the theme part down to the font scheme leaves the slot faces null;
        // this never throws for an absent theme.
        var scheme = themePart?.Theme?.ThemeElements?.FontScheme;
        var minor = scheme?.MinorFont;
        var major = scheme?.MajorFont;

        var bidiScript = BidiScript(settings);
        var cjkScripts = CjkScripts(settings);

        // The last two arguments are always set, so the East Asian and complex-script resolvers
        // always have a fallback before they reach the Latin face.
        return new ThemeFonts(
            Present(minor?.LatinFont?.Typeface?.Value),
            Present(major?.LatinFont?.Typeface?.Value),
            EastAsianTypeface(minor, cjkScripts),
            EastAsianTypeface(major, cjkScripts),
            ComplexScriptTypeface(minor, bidiScript),
            ComplexScriptTypeface(major, bidiScript),
            PlatformFontDefaults.EastAsianFallbackFamily,
            "Times New Roman");
    }

    /// <summary>The eastAsia face, overridden by a script-tagged supplemental
    /// face where one exists for one of the given scripts.</summary>
    private static string? EastAsianTypeface(FontCollectionType? font, string[] cjkScripts)
    {
        if (font is null) return null;

        // The first supplemental face whose script is one of this
        // document's East Asian scripts, if any.
        if (cjkScripts.Length > 0)
        {
            // Only the first supplemental face whose script matches is considered. If its typeface
            // is blank, the eastAsia face is used, not a later matching supplemental face.
            var supplemental = font.Elements<SupplementalFont>()
                .FirstOrDefault(f => ScriptMatches(f.Script?.Value, cjkScripts));
            if (supplemental is not null && Present(supplemental.Typeface?.Value) is { } taggedFace)
                return taggedFace;
        }

        // Also reached when the document names no East Asian language, because an empty script
        // list skips the supplemental lookup.
        return Present(font.EastAsianFont?.Typeface?.Value);
    }

    private static bool ScriptMatches(string? script, string[] scripts)
    {
        foreach (var s in scripts)
            if (string.Equals(script, s, StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }

    /// <summary>The cs face, overridden by a script-tagged supplemental face
    /// matching this document's bidi language, if any.</summary>
    private static string? ComplexScriptTypeface(FontCollectionType? font, string? script)
    {
        if (font is null) return null;

        if (!string.IsNullOrEmpty(script))
        {
            // The comparison ignores case, so a supplemental script of "arab" matches the "Arab"
            // tag from MapBidiScript.
            var tagged = font.Elements<SupplementalFont>().FirstOrDefault(
                f => string.Equals(f.Script?.Value, script, StringComparison.OrdinalIgnoreCase));
            if (tagged is not null && Present(tagged.Typeface?.Value) is { } face)
                return face;
        }

        return Present(font.ComplexScriptFont?.Typeface?.Value);
    }

    /// <summary>A face for a theme slot name — <c>majorHAnsi</c>,
    /// <c>minorEastAsia</c>, and so on.
    ///
    /// Bidi slot names answer from the Bidi faces, East Asian ones from the
    /// East Asian faces, and every other name from the Latin face of its
    /// slot.</summary>
    public string? Resolve(string theme)
    {
        if (theme is null) return null;

        // The Bidi check runs before the East Asian one. The two token sets do not overlap, so
        // their order only matters if either set grows.
        if (IsCplxToken(theme)) return ResolveBidi(theme);
        if (IsEastAsianToken(theme)) return ResolveEastAsian(theme);

        // Anything that is not a major slot name answers from the minor face.
        if (!IsMajorToken(theme)) return _minorLatin;
        return _majorLatin;
    }

    /// <summary>A face for a Bidi slot: the slot's Bidi face, else the
    /// complex-script fallback, else the slot's Latin face.</summary>
    public string? ResolveBidi(string theme)
    {
        if (theme is null) return null;

        var majorSlot = IsMajorToken(theme);
        // Order of preference: the slot's own Bidi face, then "Times New Roman" when built by
        // From, then the slot's Latin face.
        return majorSlot
            ? _majorBidi ?? _complexScriptFallback ?? _majorLatin
            : _minorBidi ?? _complexScriptFallback ?? _minorLatin;
    }

    /// <summary>A face for an East Asian slot: the slot's East Asian face,
    /// else the East Asian fallback, else the slot's Latin face.</summary>
    public string? ResolveEastAsian(string theme)
    {
        if (theme is null) return null;

        var major = IsMajorToken(theme);
        return major
            ? _majorEastAsian ?? _eastAsianFallback ?? _majorLatin
            : _minorEastAsian ?? _eastAsianFallback ?? _minorLatin;
    }

    /// <summary>The script a Bidi theme slot should resolve through,
    /// from the document's theme font languages.</summary>
    private static string? BidiScript(Settings? settings)
        => MapBidiScript(settings?.GetFirstChild<ThemeFontLanguages>()?.Bidi?.Value);

    /// <summary>An OOXML language or culture name, reduced to the ISO 15924
    /// script tag a supplemental theme font carries.</summary>
    internal static string? MapBidiScript(string? language)
    {
        if (string.IsNullOrWhiteSpace(language)) return null;

        var dash = language.IndexOf('-');
        // Only the primary subtag decides the script. For example, "ar-SA" and "fa-IR" reduce to
        // "ar" and "fa" and both give "Arab".
        var primary = (dash >= 0 ? language[..dash] : language).ToLowerInvariant();

        return primary switch
        {
            "he" or "yi" => "Hebr",
            "syr" => "Syrc",
            "dv" => "Thaa",
            _ => "Arab", // ar, fa, ur, ps, ug, ku, and everything unlisted
        };
    }

    /// <summary>The scripts an East Asian theme slot should resolve through,
    /// from the document's theme font languages.</summary>
    private static string[] CjkScripts(Settings? settings)
        => MapEastAsianScripts(settings?.GetFirstChild<ThemeFontLanguages>()?.EastAsia?.Value);

    /// <summary>An OOXML language or culture name, reduced to the ISO
    /// 15924 script tags a supplemental theme font carries — Jpan for
    /// Japanese, both hangul forms for Korean, and either Chinese form by
    /// script or region.</summary>
    internal static string[] MapEastAsianScripts(string? language)
    {
        if (string.IsNullOrWhiteSpace(language)) return Array.Empty<string>();

        // Splitting lowercases every subtag, so the Chinese test can match a script subtag
        // ("zh-Hant") or a region ("zh-TW") at any position.
        var parts = language.ToLowerInvariant().Split('-', StringSplitOptions.RemoveEmptyEntries);

        return parts[0] switch
        {
            "ja" => new[] { "Jpan" },
            "ko" => new[] { "Hang", "Kore" },
            "zh" => parts.Any(t => t is "hant" or "tw" or "hk" or "mo")
                ? new[] { "Hant" }
                : new[] { "Hans" },
            _ => Array.Empty<string>(), // everything unlisted
        };
    }

    /// <summary>
    /// Only these four names count as major. Every other string, including unknown ones, is treated
    /// as minor by the resolvers.
    /// </summary>
    private static bool IsMajorToken(string t) =>
        t is "majorHAnsi" or "majorAscii" or "majorBidi" or "majorEastAsia";

    private static bool IsCplxToken(string t) =>
        t is "majorBidi" or "minorBidi";

    /// <summary>eastAsia tokens answer from the East Asian slots.</summary>
    internal static bool IsEastAsianToken(string theme) =>
        theme is "majorEastAsia" or "minorEastAsia";

    /// <summary>A theme font face, or null where it is empty or
    /// whitespace-only.</summary>
    private static string? Present(string? face) =>
        string.IsNullOrWhiteSpace(face) ? null : face;
}
