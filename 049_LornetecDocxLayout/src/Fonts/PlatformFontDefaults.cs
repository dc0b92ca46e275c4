using System;
using System.Collections.Generic;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

// Platform default families and the probes that find them on the host.
internal static class PlatformFontDefaults
{
    /// <summary>
    /// Order matters: ProbeEastAsian returns the first hit. Windows families come first, and the
    /// open families follow them in EastAsianCandidates.
    /// </summary>
    internal static readonly string[] WindowsEastAsianCandidates =
    [
        "MS Gothic",
        "Yu Gothic",
        "Yu Gothic UI",
        "Meiryo",
        "MS PGothic",
        "MS UI Gothic",
        "Malgun Gothic",
        "Microsoft YaHei",
        "Microsoft JhengHei",
        "SimSun",
        "MS Mincho",
    ];

    // Open East Asian families a Linux host may carry but a Windows host usually lacks.
    internal static readonly string[] OpenEastAsianCandidates =
    [
        // IPA fonts.
        "IPAGothic",
        "IPAMincho",
        "IPAexGothic",
        "IPAexMincho",
        "IPAPGothic",
        "IPAPMincho",
        // Noto CJK fonts.
        "Noto Sans CJK JP",
        "Noto Serif CJK JP",
        "Noto Sans CJK SC",
        "Noto Sans CJK TC",
        "Noto Sans CJK KR",
        "Noto Serif CJK SC",
        "Noto Serif CJK TC",
        "Noto Serif CJK KR",
    ];

    /// <summary>
    /// The Windows candidates come first, so a host with both kinds prefers a Windows family.
    /// </summary>
    internal static readonly string[] EastAsianCandidates =
        [.. WindowsEastAsianCandidates, .. OpenEastAsianCandidates];

    // The first available East Asian candidate, or null when the host has none of them.
    public static string? EastAsianFallbackFamily { get; } = ProbeEastAsian();

    // The font manager's own default family, or the default typeface's, probed once.
    public static string? GenericFallbackFamily { get; } = ProbeGenericFallback();

    // The fixed complex-script fallback family.
    public const string ComplexScriptFallbackFamily = "Times New Roman";

    // MatchFamily(null) names the manager's own generic match; when that has no
    // name, the default typeface's family is used, or null if that has none either.
    internal static string? ProbeGenericFallback(SKFontManager? fontManager = null)
    {
        // When no manager is passed, the platform default is used. Tests can pass their own
        // manager.
        fontManager ??= SKFontManager.Default;
        using var probe = fontManager.MatchFamily(null, SKFontStyle.Normal);
        var family = probe?.FamilyName;
        if (!string.IsNullOrEmpty(family)) return family;
        // SKTypeface.Default is used only when the manager's generic match has no family name.
        var fallback = SKTypeface.Default.FamilyName;
        return !string.IsNullOrEmpty(fallback) ? fallback : null;
    }

    // A host's first proportional installed family in enumeration order. Fixed-pitch
    // faces are skipped first so a code face is never a silent substitute; the first
    // enumerated family of any kind is the last resort.
    internal static string? FirstEnumeratedFamily(SKFontManager? fontManager = null)
    {
        fontManager ??= SKFontManager.Default;
        return FirstProportionalFamily(fontManager) ?? FirstAnyFamily(fontManager);
    }

    private static string? FirstProportionalFamily(SKFontManager fontManager)
    {
        // Each family is opened at Normal style to test pitch, so this costs one match per family
        // up to the first proportional hit.
        foreach (string raw in fontManager.FontFamilies)
        {
            if (string.IsNullOrWhiteSpace(raw)) continue;
            using var probe = fontManager.MatchFamily(raw, SKFontStyle.Normal);
            // A fixed-pitch probe is skipped, so a monospace face is never the fallback while a
            // proportional face exists.
            if (probe is not null && !probe.IsFixedPitch) return raw;
        }
        return null;
    }

    private static string? FirstAnyFamily(SKFontManager fontManager)
    {
        foreach (string raw in fontManager.FontFamilies)
        {
            if (!string.IsNullOrWhiteSpace(raw)) return raw;
        }
        return null;
    }

    // Probes the East Asian candidate table.
    internal static string? ProbeEastAsian(
        SKFontManager? fontManager = null,
        CloudFontIndex? cloudFonts = null) =>
        ProbeEastAsian(EastAsianCandidates, fontManager, cloudFonts);

    // Returns the first candidate that the open-face index holds or that the manager
    // resolves under its own family name.
    internal static string? ProbeEastAsian(
        IReadOnlyList<string> candidates,
        SKFontManager? fontManager = null,
        CloudFontIndex? cloudFonts = null)
    {
        fontManager ??= SKFontManager.Default;
        cloudFonts ??= CloudFontIndex.Default;

        foreach (string candidate in candidates)
        {
            // The open-face index is checked before the installed faces. An indexed candidate wins
            // even if the host also has it installed.
            if (cloudFonts.Match(candidate, SKFontStyle.Normal) is not null)
                return candidate;

            using var hit = fontManager.MatchFamily(candidate, SKFontStyle.Normal);
            // The family name must match, because MatchFamily may return some other family for an
            // unknown name. Accepting that would make every candidate look installed.
            if (hit is not null && string.Equals(hit.FamilyName, candidate, StringComparison.OrdinalIgnoreCase))
                return candidate;
        }

        return null;
    }
}
