using System;
using System.Collections.Generic;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

// Installed-face searches by family name, from the exact family match through
// weight-named variants to the open-face index.
internal static class InstalledFaceSearch
{
    // Open-face index behind the final lookup.
    private static readonly CloudFontIndex OpenFaces = CloudFontIndex.Default;

    // Localized family aliases behind the re-match of a localized name.
    private static readonly LocalizedFamilyIndex LocalizedFamilies = LocalizedFamilyIndex.Default;

    // Full match strategy: width-aware exact family match, a width-decomposed retry,
    // a re-match of a localized name under its installed family, a Light variant,
    // a named weight variant, a weight token variant, then the open-face index.
    internal static FaceMatch? Match(string family, bool bold, bool italic)
    {
        // A name such as a Condensed family is split into a width and a base family. This lets a
        // width variant be found under the base name.
        var (width, baseFamily) = FontFamilyNameParser.ParseWidth(family);
        var style = FontFamilyNameMatcher.ToStyle(bold, italic, width);
        // Cross-width matches are refused here so a Condensed request never quietly takes a Normal
        // face. The width-variant retry only runs when the genuine match is null.
        var exact = FontFamilyNameMatcher.MatchGenuine(family, width, style, requireWidthMatch: true)
            ?? FontFamilyNameMatcher.MatchWidthVariant(family, baseFamily, width, style);
        // An exact match still passes the bold-weight guard.
        if (exact is not null)
            return SimulatedBoldGuard.AcceptAtRequestedWeight(exact, bold);

        // A localized family name is mapped to its installed family name and
        // re-resolved as a genuine face of that family.
        var canonical = LocalizedFamilies.ResolveCanonical(family);
        // This step is skipped when the localized name maps back to itself. That prevents a repeat
        // of the exact match that already failed.
        if (canonical is not null
            && !canonical.Equals(family, StringComparison.OrdinalIgnoreCase)
            && FontFamilyNameParser.ParseWidth(canonical) is var (canonicalWidth, _)
            && FontFamilyNameMatcher.MatchGenuine(canonical, canonicalWidth,
                FontFamilyNameMatcher.ToStyle(bold, italic, canonicalWidth), requireWidthMatch: true)
                is { } replacement)
        {
            return SimulatedBoldGuard.AcceptAtRequestedWeight(replacement, bold);
        }

        // Light, named-weight and weight-token variants come back from the matcher already
        // decided. The bold guard is not applied to them here.
        if (FontFamilyNameMatcher.MatchLightVariant(family, bold, italic) is { } lightVariant)
            return lightVariant;

        // An explicit weight keyword ("Medium", "Thin", "SemiBold", "ExtraLight") names
        // a weight of its own and is searched before the open-face index.
        if (FontFamilyNameMatcher.MatchNamedWeightVariant(family, bold, italic) is { } namedWeightVariant)
            return namedWeightVariant;

        if (FontFamilyNameMatcher.MatchWeightTokenVariant(family, bold, italic) is { } tokenVariant)
            return tokenVariant;

        // An open-face hit gets a plain weight check instead of the table-based guard. Any bold
        // request served by a face lighter than 600 is emboldened.
        if (OpenFaces.Match(family, style) is { } cloud)
            return new FaceMatch(cloud, SimulatedBoldGuard.NeedsSyntheticBold(cloud, bold));

        return null;
    }

    // The first candidate with a genuine face at normal width, a Light variant, or an
    // open-face hit serves the request style.
    internal static FaceMatch? MatchFirstAvailable(IReadOnlyList<string> candidates, SKFontStyle style)
    {
        // Weight 600 (SemiBold) or above counts as a bold request. For example, 500 is not bold,
        // but 600 and 700 are.
        var bold = style.Weight >= (int)SKFontStyleWeight.SemiBold;
        var italic = style.Slant != SKFontStyleSlant.Upright;
        // Candidates are tried in list order, and every step is tried per candidate before moving
        // on. A later candidate's genuine face therefore loses to an earlier candidate's open-face
        // hit.
        foreach (var candidate in candidates)
        {
            if (FontFamilyNameMatcher.MatchGenuine(candidate,
                    SKFontStyleWidth.Normal, style, requireWidthMatch: true) is { } genuine)
            {
                return SimulatedBoldGuard.AcceptAtRequestedWeight(genuine, bold);
            }
            if (FontFamilyNameMatcher.MatchLightVariant(candidate, bold, italic) is { } lightVariant)
                return lightVariant;
            if (OpenFaces.Match(candidate, style) is { } cloud)
                return new FaceMatch(cloud, SimulatedBoldGuard.NeedsSyntheticBold(cloud, bold));
        }
        return null;
    }
}
