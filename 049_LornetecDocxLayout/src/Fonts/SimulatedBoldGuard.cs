using System;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

// Decides whether a matched face needs synthetic bold for a bold request; every
// exact-family match funnels through here.
internal static class SimulatedBoldGuard
{
    /// <summary>
    /// Lookups for the regular companion face always go through the platform default manager.
    /// </summary>
    private static readonly SKFontManager Manager = SKFontManager.Default;

    internal static FaceMatch AcceptAtRequestedWeight(SKTypeface typeface, bool bold)
    {
        if (!bold)
            return new FaceMatch(typeface, false);

        // A bold request landing on a face lighter than semibold is emboldened.
        if (typeface.FontWeight < 600)
            return new FaceMatch(typeface, true);

        // A face whose own tables declare it bold is a genuine bold.
        if (FontFaceTables.DeclaresBold(typeface))
            return new FaceMatch(typeface, false);

        // Otherwise, when the face is only a simulated bold of the family's regular
        // face, serve the regular face with synthetic bold instead.
        var substituted = TrySubstituteBold(typeface);
        // If no lighter same-family face exists, the heavy face is kept as it stands.
        if (substituted is null)
            return new FaceMatch(typeface, false);
        if (!FontFaceTables.IsSimulatedBold(typeface, substituted))
        {
            substituted.Dispose();
            return new FaceMatch(typeface, false);
        }

        // Ownership passes to the result: the heavy face is disposed and the regular face is
        // returned with synthetic bold.
        typeface.Dispose();
        return new FaceMatch(substituted, true);
    }

    private static SKTypeface? TrySubstituteBold(SKTypeface typeface)
    {
        var name = typeface.FamilyName;
        if (string.IsNullOrWhiteSpace(name))
            return null;

        var current = typeface.FontStyle;
        var bold = Manager.MatchFamily(name, new SKFontStyle(
            (int)SKFontStyleWeight.Normal, current.Width, current.Slant));
        // The variable is named bold, but the match asks for Normal weight. It is accepted only
        // when it is the same family, lighter than the current face and below 600, and has the
        // same width. Anything else is disposed and null is returned.
        if (bold is not null
            && string.Equals(bold.FamilyName, name, StringComparison.OrdinalIgnoreCase)
            && bold.FontWeight < current.Weight
            && bold.FontWeight < (int)SKFontStyleWeight.SemiBold
            && bold.FontStyle.Width == current.Width)
            return bold;

        bold?.Dispose();
        return null;
    }

    // True when a bold request resolved to a face lighter than semibold.
    internal static bool NeedsSyntheticBold(SKTypeface typeface, bool bold) =>
        bold && typeface.FontWeight < (int)SKFontStyleWeight.SemiBold;
}
