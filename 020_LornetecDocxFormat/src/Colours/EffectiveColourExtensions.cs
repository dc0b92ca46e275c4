/*
 * Turns shading, highlight and colour elements into System.Drawing colours, returning null when
 * nothing usable is found. For each of a shading's fill and foreground, a theme colour with its
 * tint and shade is tried first, then the plain attribute value through ColourDefinitionResolver.
 * The shading's val attribute then chooses which of the two is returned. Highlights are matched
 * against preset colour names. The ThemeCache argument supplies every theme lookup, and no state
 * is kept between calls.
 */
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Color = System.Drawing.Color;

namespace Lornetec.Docx.Format.Colours;

internal static class EffectiveColourExtensions
{
    /// <summary>
    /// Works on the typed Shd element; ExtractShading below runs the same steps on any element, so
    /// a change to one should be made to both.
    /// </summary>
    public static Color? Extract(this Shd shd, ThemeCache theme)
    {
        // First, look to see if we can resolve a background or foreground from colours.
        IReadOnlyXAttribute fillTheme = shd.Attribute(XNames.W.themeFill);
        IReadOnlyXAttribute fillTint = shd.Attribute(XNames.W.themeFillTint);
        IReadOnlyXAttribute fillShade = shd.Attribute(XNames.W.themeFillShade);

        // The theme lookup wins: when themeFill resolves, the fill attribute is never read.
        bool hasFill = theme.TryResolveThemeColor(fillTheme, fillTint, fillShade, out Color fill)
                       || ColourDefinitionResolver.TryParseColour(shd.Attribute(XNames.W.fill)?.Value, out fill);

        IReadOnlyXAttribute colourTheme = shd.Attribute(XNames.W.themeColor);
        IReadOnlyXAttribute colourTint = shd.Attribute(XNames.W.themeTint);
        IReadOnlyXAttribute colourShade = shd.Attribute(XNames.W.themeShade);

        bool hasColour = theme.TryResolveThemeColor(colourTheme, colourTint, colourShade, out Color colour)
                         || ColourDefinitionResolver.TryParseColour(shd.Attribute(XNames.W.color)?.Value, out colour);

        // If we didn't find either, there's nothing to do.
        if (!hasFill && !hasColour)
        {
            // An element with neither a resolvable fill nor a resolvable colour gives null, not a
            // default.
            return null;
        }

        // If we did, we don't have defaults for either, apply the other.
        if (!hasFill)
        {
            // When only a colour resolved, it is kept and the fill falls back to
            // SystemColours.DefaultBackground.
            fill = SystemColours.DefaultBackground;
        }

        if (!hasColour)
        {
            // When only a fill resolved, the colour copies it, so "nil" and "solid" patterns also
            // return the fill.
            colour = fill;
        }

        return ResolveShadingColour(shd.Attribute(XNames.W.val)?.Value, colour, fill);
    }

    public static Color? ExtractShading(this IReadOnlyXElement shd, ThemeCache theme)
    {
        // First, look to see if we can resolve a background or foreground from colours.
        IReadOnlyXAttribute fillTheme = shd.Attribute(XNames.W.themeFill);
        IReadOnlyXAttribute fillTint = shd.Attribute(XNames.W.themeFillTint);
        IReadOnlyXAttribute fillShade = shd.Attribute(XNames.W.themeFillShade);

        bool hasFill = theme.TryResolveThemeColor(fillTheme, fillTint, fillShade, out Color fill)
                       || ColourDefinitionResolver.TryParseColour(shd.Attribute(XNames.W.fill)?.Value, out fill);

        IReadOnlyXAttribute colourTheme = shd.Attribute(XNames.W.themeColor);
        IReadOnlyXAttribute colourTint = shd.Attribute(XNames.W.themeTint);
        IReadOnlyXAttribute colourShade = shd.Attribute(XNames.W.themeShade);

        bool hasColour = theme.TryResolveThemeColor(colourTheme, colourTint, colourShade, out Color colour)
                         || ColourDefinitionResolver.TryParseColour(shd.Attribute(XNames.W.color)?.Value, out colour);

        // If we didn't find either, there's nothing to do.
        if (!hasFill && !hasColour)
        {
            return null;
        }

        // If we did, we don't have defaults for either, apply the other.
        if (!hasFill)
        {
            fill = SystemColours.DefaultBackground;
        }

        if (!hasColour)
        {
            colour = fill;
        }

        return ResolveShadingColour(shd.Attribute(XNames.W.val)?.Value, colour, fill);
    }

    /// <summary>
    /// The pattern is compared case-insensitively. "nil" and "solid" return the foreground colour.
    /// "clear", any other pattern and a missing val return the fill. For example, val "Solid" with
    /// colour red and fill yellow gives red, while val "pct25" gives yellow.
    /// </summary>
    private static Color ResolveShadingColour(string? val, Color colour, Color fill)
    {
        return val?.ToLowerInvariant() switch
        {
            "clear" => fill,
            "nil" => colour,
            "solid" => colour,
            _ => fill
        };
    }

    public static Color? Extract(this Highlight highlight)
    {
        IReadOnlyXAttribute? val = highlight.Attribute(XNames.W.val);
        // A highlight without val gives null before any name parsing.
        if (val is null)
        {
            return null;
        }

        return ParseHighlightVal(val);
    }

    public static Color? Extract(this Styles.Color colour, ThemeCache theme)
    {
        // As with shading, a resolvable theme colour takes precedence over the val attribute.
        if (theme.TryResolveThemeColor(colour.Attribute(XNames.W.themeColor),
                colour.Attribute(XNames.W.themeTint),
                colour.Attribute(XNames.W.themeShade),
                out Color themeColour))
        {
            return themeColour;
        }

        if (ColourDefinitionResolver.TryParseColour(colour.Attribute(XNames.W.val)?.Value, out Color parsed))
        {
            return parsed;
        }

        // Null when neither the theme attribute nor val resolves.
        return null;
    }

    /// <summary>
    /// Mirrors the typed Highlight overload for a plain element.
    /// </summary>
    public static Color? ExtractHighlight(this IReadOnlyXElement highlight)
    {
        IReadOnlyXAttribute? val = highlight.Attribute(XNames.W.val);
        if (val is null)
        {
            return null;
        }

        return ParseHighlightVal(val);
    }

    public static Color? ParseHighlightVal(this IReadOnlyXAttribute highlight)
    {
        // "none" is the special case where no colour is actually applied.
        if (highlight.Value.EqualIgnoringCase("none"))
        {
            return null;
        }

        // A name that is not a known preset colour also gives null, so "none" and unknown names
        // cannot be told apart by the result.
        if (highlight.Value.TryParsePresetColor(out Color presetColour))
        {
            return presetColour;
        }

        return null;
    }
}
