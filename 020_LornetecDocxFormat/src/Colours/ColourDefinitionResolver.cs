/*
 * Resolves a DrawingML colour definition element into a System.Drawing.Color. ExtractColour takes
 * the definition's first child as the colour specification. It dispatches on that child's local
 * name to a resolver for sRGB hex, percentage RGB, HSL, preset, system or theme scheme colours. It
 * then folds the specification's own child elements over the result as transforms. HslColour holds
 * hue in degrees and saturation, luminance and alpha as 0..1 factors, and converts to and from
 * sRGB so those components can be adjusted.
 */
using System.Drawing;
using System.Globalization;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Colours;

internal static class ColourDefinitionResolver
{
    /// <summary>
    /// https://lgl-docs.liquid-technologies.com/liquidxml-studio/2019/codegen_and_schema/generated/c_sharp_net_framework_dom_and_xmlserialization/dom_elements/dm_l_fill_properties.htm
    /// https://docs.microsoft.com/en-us/office/open-xml/word-processing?redirectedfrom=MSDN#extensions
    /// </summary>
    internal static Color ExtractColour(this IReadOnlyXElement colourDef, ThemeCache? theme = null)
    {
        // First() throws when the definition has no child element, so the definition must contain
        // a specification.
        var spec = colourDef.Elements().First();

        var c = ResolveColourSpecification(spec, theme);

        // Children of the specification are applied in document order, each transform receiving
        // the colour produced by the previous one.
        return spec.Elements().Aggregate(c, ColourTransformResolver.ApplyTransform);
    }

    private static Color ResolveColourSpecification(IReadOnlyXElement spec, ThemeCache? theme)
    {
        // A schemeClr with no theme falls through to the default arm and throws, just as an
        // unknown element name does.
        return spec.Name.LocalName switch
        {
            "srgbClr" => ResolveSRGB(spec),
            "scrgbClr" => ResolveRGB(spec),
            "hslClr" => ResolveHSL(spec),
            "prstClr" => ResolvePreset(spec),
            "sysClr" => ResolveSystem(spec),
            "schemeClr" when theme is not null => ResolveScheme(spec, theme),
            _ => throw new ArgumentOutOfRangeException(nameof(spec), $"Unexpected colour specification element {spec.Name}")
        };
    }

    private static Color ResolveSRGB(IReadOnlyXElement spec) =>
        ColorTranslator.FromHtml($"#{spec.Attribute(XNames.DMLUnprefixed.val)?.Value}");

    public static Color ParseColour(string colour) => ColorTranslator.FromHtml($"#{colour}");

    public static bool TryParseColour(string? colourVal, out Color colour)
    {
        colour = Color.Empty;

        if (colourVal is null)
        {
            return false;
        }

        // "auto" in any letter case is reported as no colour instead of being parsed.
        if (colourVal.EqualIgnoringCase("auto"))
        {
            return false;
        }

        // Parse failures from ColorTranslator are swallowed, leaving colour as Color.Empty.
        try
        {
            colour = ParseColour(colourVal);

            return true;
        }
        catch
        {
            return false;
        }
    }

    private static Color ResolvePreset(IReadOnlyXElement spec)
    {
        // A missing val attribute and a name unknown to the preset table both end in the exception
        // below.
        if (spec.Attribute(XNames.DMLUnprefixed.val)?.Value is {} name &&
            PresetColourExtensions.TryParsePresetColor(name, out var colour))
        {
            return colour;
        }

        throw new InvalidOperationException();
    }

    private static Color ResolveHSL(IReadOnlyXElement spec)
    {
        Assert.That(spec.Name == XNames.A.hslClr, "spec.Name == A.hslClr");

        if (!int.TryParse(spec.Attribute(XNames.DMLUnprefixed.hue)?.Value, NumberStyles.Integer,
                CultureInfo.InvariantCulture, out int hueMod))
        {
            throw new InvalidOperationException();
        }

        if (!(spec.Attribute(XNames.DMLUnprefixed.sat)?.Value).TryParsePercentage(out double sat))
        {
            throw new InvalidOperationException();
        }

        if (!(spec.Attribute(XNames.DMLUnprefixed.lum)?.Value).TryParsePercentage(out double lum))
        {
            throw new InvalidOperationException();
        }

        // hue is in 60000ths of a degree, and the integer division truncates it to whole degrees,
        // so 5400000 gives 90; sat and lum arrive as factors such as 0.5 from "50%".
        var hsl = new HslColour(hueMod / 60000, sat, lum, 1.0);

        return hsl.ToSrgb();
    }

    /// <summary>
    /// https://stackoverflow.com/questions/1636333/how-to-tell-if-a-color-is-a-system-color
    /// 
    /// The val attribute is parsed against the list of named predefined system colours (HTML colours,
    /// Custom colours, Operating system window colours, MS Office standard colours).
    /// The lastClr is parsed into an SRGBColor value (see the SRGB section above) and should be used
    /// as a fallback if the color description is not supported by the viewing application.
    /// </summary>
    private static Color ResolveSystem(IReadOnlyXElement spec)
    {
        Assert.That(spec.Name == XNames.A.sysClr, "spec.Name == A.sysClr");

        // Known system colour names win; the lastClr hex value is used only when val is absent or
        // not in the table.
        if (spec.Attribute(XNames.DMLUnprefixed.val)?.Value is {} name &&
            SystemColours.DefaultColours.TryGetValue(name, out var definedColour))
        {
            return definedColour;
        }

        if (spec.Attribute(XNames.DMLUnprefixed.lastClr)?.Value is {} fallback)
        {
            return ColorTranslator.FromHtml($"#{fallback}");
        }

        throw new InvalidOperationException("Failed to resolve system colour");
    }

    private static Color ResolveScheme(IReadOnlyXElement spec, ThemeCache theme)
    {
        Assert.That(spec.Name == XNames.A.schemeClr, "spec.Name == A.schemeClr");

        // Unlike the other resolvers, a missing or unknown scheme name yields Color.Empty instead
        // of throwing.
        return spec.Attribute(XNames.DMLUnprefixed.val)?.Value is {} name &&
               theme.TryGetValue(name, out var colour)
                   ? colour
                   : Color.Empty;
    }

    private static Color ResolveRGB(IReadOnlyXElement spec)
    {
        if (!(spec.Attribute(XNames.DMLUnprefixed.r)?.Value).TryParsePercentage(out var r))
        {
            throw new InvalidOperationException();
        }

        if (!(spec.Attribute(XNames.DMLUnprefixed.g)?.Value).TryParsePercentage(out var g))
        {
            throw new InvalidOperationException();
        }

        if (!(spec.Attribute(XNames.DMLUnprefixed.b)?.Value).TryParsePercentage(out var b))
        {
            throw new InvalidOperationException();
        }

        // AsByte scales each factor by 255, so "50%" becomes 127.5 before ClampToByte.
        return Color.FromArgb(r.AsByte(), g.AsByte(), b.AsByte());

    }

    internal record HslColour(double Hue, double Sat, double Lum, double Alpha)
    {

        public Color ToSrgb()
        {
            // c is the chroma, hPrime the 60-degree sector and x the middle component; for hue
            // 120, sat 1, lum 0.5 this gives c 1, hPrime 2 and x 0, so the result is pure green
            // (0, 255, 0) once m is 0.
            double c = (1 - Math.Abs(2 * Lum - 1)) * Sat;
            double hPrime = Hue / 60;
            double x = c * (1 - Math.Abs(hPrime % 2 - 1));

            // An hPrime of 5 or more, or below 0, takes the last arm; hue 360 gives hPrime 6 and x
            // 0, so the result is red again.
            var (r, g, b) = hPrime switch
            {
                >= 0 and < 1 => (c, x, 0d),
                >= 1 and < 2 => (x, c, 0d),
                >= 2 and < 3 => (0d, c, x),
                >= 3 and < 4 => (0d, x, c),
                >= 4 and < 5 => (x, 0d, c),
                _ => (c, 0d, x)
            };

            double m = Lum - c / 2;

            byte a = (Alpha * 255).ClampToByte();
            byte R = ((r + m) * 255).ClampToByte();
            byte G = ((g + m) * 255).ClampToByte();
            byte B = ((b + m) * 255).ClampToByte();

            return Color.FromArgb(a, R, G, B);
        }

        public static HslColour From(Color c)
        {
            double R = c.R / 255.0, G = c.G / 255.0, B = c.B / 255.0, A = c.A / 255.0;

            double max = Math.Max(R, Math.Max(G, B));
            double min = Math.Min(R, Math.Min(G, B));
            double delta = max - min;
            double L = (max + min) / 2;

            // Saturation is scaled by lightness: for pure red, delta 1 and L 0.5 give S = 1 / (1 -
            // 0) = 1.
            double S = delta == 0 ? 0 : delta / (1 - Math.Abs(2 * L - 1));

            double H;
            if (delta == 0)
            {
                H = 0;
            }
            else if (max == R)
            {
                // C# % keeps the sign, so a negative ratio gives a negative hue here: (1, 0, 0.5)
                // yields -30, which is corrected to 330 below.
                H = 60 * (((G - B) / delta) % 6);
            }
            else if (max == G)
            {
                H = 60 * (((B - R) / delta) + 2);
            }
            else
            {
                H = 60 * (((R - G) / delta) + 4);
            }

            if (H < 0)
            {
                H += 360;
            }

            return new(H, S, L, A);
        }

        public HslColour WithHue(double hue)
        {
            // Hue is wrapped into 0..360, so -30 becomes 330 and 400 becomes 40; exactly 360 is
            // kept as is.
            var h = hue switch
            {
                < 0 => hue % 360 + 360,
                > 360 => hue % 360,
                _ => hue
            };

            return new(h, Sat, Lum, Alpha);
        }

        public HslColour WithLum(double lum)
        {
            // Luminance is clamped to 0..1 instead of wrapped; WithSat below does the same for
            // saturation.
            var l = lum switch
            {
                < 0 => 0,
                > 1 => 1,
                _ => lum
            };

            return new(Hue, Sat, l, Alpha);
        }

        public HslColour WithSat(double sat)
        {
            var s = sat switch
            {
                < 0 => 0,
                > 1 => 1,
                _ => sat
            };

            return new(Hue, s, Lum, Alpha);
        }
    }
}
