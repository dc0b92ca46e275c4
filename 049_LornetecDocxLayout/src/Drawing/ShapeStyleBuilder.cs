using System.Globalization;
using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Parsing;

namespace Lornetec.Docx.Layout.Drawing;

/// <summary>
/// Shared pieces of the DrawingML and VML shape-style parsers: the parsed style, colour
/// normalisation and resolution, alpha, preset dashes and the unimplemented-preset report.
/// </summary>
internal static class ShapeStyleBuilder
{
    /// <summary>A shape's parsed geometry, fill, outline, transform and font-reference colour.</summary>
    internal sealed record ShapeStyle(
        ShapeGeometry? Geometry,
        ShapeFill? Fill,
        ShapeOutline? Outline,
        ShapeTransform? TransformOrNull,
        string? FontColorHex)
    {
        /// <summary>The transform, untransformed when none was read.</summary>
        public ShapeTransform Transform => TransformOrNull ?? default;
    }

    /// <summary>
    /// Normalises a colour value to upper-case <c>RRGGBB</c>: a leading '#' and any trailing
    /// VML palette index ("red [3213]") are dropped, <c>#RGB</c> is expanded, and the common
    /// colour names map to their sRGB values. Anything else gives null.
    /// </summary>
    public static string? NormalizeColor(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;
        var token = value.Trim();
        var space = token.IndexOf(' ');
        if (space > 0)
            token = token[..space];
        token = token.TrimStart('#');
        if (token.Length == 3 && IsHex(token))
            return string.Concat(token[0], token[0], token[1], token[1], token[2], token[2]).ToUpperInvariant();
        if (token.Length == 6 && IsHex(token))
            return token.ToUpperInvariant();
        return NamedColors.TryGetValue(token, out var hex) ? hex : null;
    }

    /// <summary>The a:alpha child of a colour (or of the first colour under a fill), 0 to 1; opaque when absent.</summary>
    public static double Alpha(OpenXmlElement? element)
    {
        var color = ColorElement(element) ?? element;
        var alpha = DrawingXml.DirectChild(color, "alpha");
        return DrawingXml.Percent(DrawingXml.Attr(alpha, "val")) is { } fraction ? Math.Clamp(fraction, 0d, 1d) : 1d;
    }

    /// <summary>
    /// Resolves the first colour child of a fill or style reference: sRGB, preset and system
    /// colours directly, scheme colours through the theme. lumMod/lumOff are applied. An
    /// unresolvable colour adds a diagnostic and gives null.
    /// </summary>
    public static string? ColorHex(OpenXmlElement element, ThemeColors theme, List<Diagnostic> diagnostics, string sourcePath)
    {
        var color = ColorElement(element);
        if (color is null)
            return null;
        string? hex = color.LocalName switch
        {
            "srgbClr" or "prstClr" => NormalizeColor(DrawingXml.Attr(color, "val")),
            "sysClr" => NormalizeColor(DrawingXml.Attr(color, "lastClr")),
            "schemeClr" => DrawingXml.Attr(color, "val") is { } slot ? NormalizeColor(theme.Resolve(slot)) : null,
            _ => null,
        };
        if (hex is null)
        {
            diagnostics.Add(new Diagnostic(
                "shape-color-unresolved",
                DiagnosticSeverity.Info,
                $"A DrawingML {color.LocalName} colour could not be resolved; the shape part that uses it is not drawn.",
                sourcePath));
            return null;
        }

        return ApplyLuminance(hex, color);
    }

    /// <summary>The colour of a solid fill, or null for no fill / a non-solid fill.</summary>
    public static string? SolidFillHex(ShapeFill? fill) =>
        fill is { Kind: ShapeFillKind.Solid } ? fill.ColorHex : null;

    /// <summary>
    /// Reports a preset geometry the renderer does not draw with its own outline (it falls back
    /// to the bounding rectangle).
    /// </summary>
    public static void ReportUnimplementedPreset(ShapeGeometry? geometry, string sourcePath, List<Diagnostic> diagnostics)
    {
        if (!ShapePresets.IsUnimplementedPreset(geometry))
            return;
        diagnostics.Add(new Diagnostic(
            "shape-preset-unimplemented",
            DiagnosticSeverity.Info,
            $"Preset shape '{geometry!.PresetName}' is not drawn with its own outline; its bounding rectangle is used.",
            sourcePath));
    }

    /// <summary>
    /// Maps a DrawingML <c>prstDash</c> or VML <c>dashstyle</c> name to dash/gap lengths in
    /// multiples of the line width. Solid, empty and unknown names give false.
    /// </summary>
    public static bool TryPresetDash(string? name, out IReadOnlyList<double>? pattern)
    {
        pattern = name?.Trim().ToLowerInvariant() switch
        {
            "dash" => [4d, 3d],
            "sysdash" or "shortdash" => [3d, 1d],
            "dot" => [1d, 3d],
            "sysdot" or "shortdot" => [1d, 1d],
            "dashdot" => [4d, 3d, 1d, 3d],
            "lgdash" or "longdash" => [8d, 3d],
            "lgdashdot" or "longdashdot" => [8d, 3d, 1d, 3d],
            "lgdashdotdot" or "longdashdotdot" => [8d, 3d, 1d, 3d, 1d, 3d],
            "sysdashdot" or "shortdashdot" => [3d, 1d, 1d, 1d],
            "sysdashdotdot" or "shortdashdotdot" => [3d, 1d, 1d, 1d, 1d, 1d],
            _ => null,
        };
        return pattern is not null;
    }

    private static OpenXmlElement? ColorElement(OpenXmlElement? element) =>
        element is null
            ? null
            : element.LocalName is "srgbClr" or "sysClr" or "prstClr" or "schemeClr" or "scrgbClr" or "hslClr"
                ? element
                : element.ChildElements.FirstOrDefault(child =>
                    child.LocalName is "srgbClr" or "sysClr" or "prstClr" or "schemeClr" or "scrgbClr" or "hslClr");

    /// <summary>Applies a:lumMod and a:lumOff (HSL luminance) to a resolved colour.</summary>
    private static string ApplyLuminance(string hex, OpenXmlElement color)
    {
        var lumMod = DrawingXml.Percent(DrawingXml.Attr(DrawingXml.DirectChild(color, "lumMod"), "val"));
        var lumOff = DrawingXml.Percent(DrawingXml.Attr(DrawingXml.DirectChild(color, "lumOff"), "val"));
        if (lumMod is null && lumOff is null)
            return hex;
        double r = int.Parse(hex[..2], NumberStyles.HexNumber) / 255d;
        double g = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber) / 255d;
        double b = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber) / 255d;
        double max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
        double l = (max + min) / 2d, h = 0d, s = 0d;
        if (max != min)
        {
            double d = max - min;
            s = l > 0.5 ? d / (2d - max - min) : d / (max + min);
            h = max == r ? (g - b) / d + (g < b ? 6d : 0d) : max == g ? (b - r) / d + 2d : (r - g) / d + 4d;
            h /= 6d;
        }
        l = Math.Clamp(l * (lumMod ?? 1d) + (lumOff ?? 0d), 0d, 1d);
        if (s == 0d)
        {
            r = g = b = l;
        }
        else
        {
            double q = l < 0.5 ? l * (1d + s) : l + s - l * s;
            double p = 2d * l - q;
            r = HueToRgb(p, q, h + 1d / 3d);
            g = HueToRgb(p, q, h);
            b = HueToRgb(p, q, h - 1d / 3d);
        }
        return string.Create(CultureInfo.InvariantCulture, $"{(int)Math.Round(r * 255):X2}{(int)Math.Round(g * 255):X2}{(int)Math.Round(b * 255):X2}");
    }

    private static double HueToRgb(double p, double q, double t)
    {
        if (t < 0d) t += 1d;
        if (t > 1d) t -= 1d;
        if (t < 1d / 6d) return p + (q - p) * 6d * t;
        if (t < 0.5d) return q;
        if (t < 2d / 3d) return p + (q - p) * (2d / 3d - t) * 6d;
        return p;
    }

    private static bool IsHex(string token) =>
        token.All(Uri.IsHexDigit);

    private static readonly Dictionary<string, string> NamedColors = new(StringComparer.OrdinalIgnoreCase)
    {
        ["black"] = "000000", ["white"] = "FFFFFF", ["red"] = "FF0000", ["green"] = "008000",
        ["lime"] = "00FF00", ["blue"] = "0000FF", ["yellow"] = "FFFF00", ["cyan"] = "00FFFF",
        ["aqua"] = "00FFFF", ["magenta"] = "FF00FF", ["fuchsia"] = "FF00FF", ["gray"] = "808080",
        ["grey"] = "808080", ["silver"] = "C0C0C0", ["maroon"] = "800000", ["olive"] = "808000",
        ["navy"] = "000080", ["purple"] = "800080", ["teal"] = "008080", ["orange"] = "FFA500",
        ["darkBlue"] = "00008B", ["darkCyan"] = "008B8B", ["darkGreen"] = "006400", ["darkMagenta"] = "8B008B",
        ["darkRed"] = "8B0000", ["darkYellow"] = "808000", ["darkGray"] = "A9A9A9", ["lightGray"] = "D3D3D3",
    };
}
