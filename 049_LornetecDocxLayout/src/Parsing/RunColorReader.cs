/*
 * Maps run-level color tokens to RGB values: theme color references through the document theme
 * with tint and shade applied, and named highlight values through a fixed table.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Units;
using Color = DocumentFormat.OpenXml.Wordprocessing.Color;

namespace Lornetec.Docx.Layout.Parsing;

internal static class RunColorReader
{
    internal static ColorRgb? ResolveThemeColor(string? token, string? themeTint, string? themeShade, ThemeColors themeColors)
    {
        string? key = ThemeColors.SlotKeyForThemeColor(token);

        // Yields null both when the token names no theme slot and when the slot's resolved value
        // does not parse as hex, so tint and shade are applied only to a real base color.
        if (key is null || ColorRgb.FromHex(themeColors.Resolve(key)) is not ColorRgb baseColor)
        {
            return null;
        }

        return ThemeTintShade.Apply(baseColor, themeTint, themeShade);
    }

    internal static ColorRgb? MapHighlight(string? value)
    {
        // Names are matched case-sensitively; any other value, including null, maps to null.
        return value switch
        {
            "black" => new ColorRgb(0, 0, 0),
            "blue" => new ColorRgb(0, 0, 255),
            "cyan" => new ColorRgb(0, 255, 255),
            "green" => new ColorRgb(0, 255, 0),
            "magenta" => new ColorRgb(255, 0, 255),
            "red" => new ColorRgb(255, 0, 0),
            "yellow" => new ColorRgb(255, 255, 0),
            "white" => new ColorRgb(255, 255, 255),
            "darkBlue" => new ColorRgb(0, 0, 139),
            "darkCyan" => new ColorRgb(0, 139, 139),
            "darkGreen" => new ColorRgb(0, 100, 0),
            "darkMagenta" => new ColorRgb(128, 0, 128),
            "darkRed" => new ColorRgb(139, 0, 0),
            "darkYellow" => new ColorRgb(128, 128, 0),
            "darkGray" => new ColorRgb(169, 169, 169),
            "lightGray" => new ColorRgb(211, 211, 211),
            _ => null
        };
    }
}
