/*
 * Converts one OOXML run-properties element into a RunPropertiesDelta that holds only what that
 * element states, so a later merge can still inherit every unset value from styles and defaults.
 * Read checks each child element in a fixed order and writes straight into a single delta. Theme
 * fonts and theme colours are optional. Without them, theme references resolve to nothing and only
 * literal values count. Highlight must be read before shading, because the shading step fills the
 * highlight only when none is set yet.
 */
using System;
using System.Linq;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Units;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

internal static class RunPropertiesDeltaReader
{
    /// <summary>
    /// A null element gives an empty delta. When openTypeFeatures is false, ligatures stay null no
    /// matter what the element says.
    /// </summary>
    internal static RunPropertiesDelta Read(
        OpenXmlElement? properties,
        ThemeFonts? theme = null,
        ThemeColors? themeColors = null,
        bool openTypeFeatures = true)
    {
        var delta = new RunPropertiesDelta();
        if (properties is null)
        {
            return delta;
        }

        var fonts = properties.GetFirstChild<RunFonts>();
        // The first non-blank candidate wins, in this order: ASCII theme font, literal ASCII font,
        // high-ANSI theme font, literal high-ANSI font. If the theme is null, each theme lookup
        // yields null and the chain falls through to the literal name, so a theme font can
        // override a literal ascii name that is present too.
        delta.FontFamily = NonBlank(theme?.Resolve(OoxmlToken.RawText(fonts?.AsciiTheme)))
                           ?? NonBlank(fonts?.Ascii?.Value)
                           ?? NonBlank(theme?.Resolve(OoxmlToken.RawText(fonts?.HighAnsiTheme)))
                           ?? NonBlank(fonts?.HighAnsi?.Value);
        // The East Asian and complex-script slots each try their own theme lookup first and then
        // the literal attribute. They never fall back to the ASCII chain.
        delta.EastAsianFontFamily = NonBlank(theme?.ResolveEastAsian(OoxmlToken.RawText(fonts?.EastAsiaTheme)))
                                    ?? NonBlank(fonts?.EastAsia?.Value);
        delta.ComplexScriptFontFamily = NonBlank(theme?.ResolveBidi(OoxmlToken.RawText(fonts?.ComplexScriptTheme)))
                                        ?? NonBlank(fonts?.ComplexScript?.Value);
        delta.FontHint = FontHintToken(OoxmlToken.RawText(fonts?.Hint));

        // Unlike the on/off toggles below, size is assigned unconditionally, so a missing size
        // element gives whatever the converter returns for null text.
        delta.FontSize = OoxmlMeasure.SignedHalfPointsOrUniversalToPoints(
            properties.GetFirstChild<FontSize>()?.Val?.InnerText);

        var bold = properties.GetFirstChild<Bold>();
        // Each toggle is set only when its element exists. An absent element keeps the property
        // unset for inheritance, while a present element with an off value stores an explicit
        // false that can override an inherited true.
        if (bold is not null)
        {
            delta.Bold = OoxmlToken.IsOn(bold);
        }

        var italic = properties.GetFirstChild<Italic>();
        if (italic is not null)
        {
            delta.Italic = OoxmlToken.IsOn(italic);
        }

        // rtl is found by name rather than by typed lookup. ReadOnOffElement returns null when the
        // element is absent.
        delta.Rtl = ReadOnOffElement(properties, "rtl");

        var boldCs = properties.GetFirstChild<BoldComplexScript>();
        if (boldCs is not null)
        {
            delta.BoldComplexScript = OoxmlToken.IsOn(boldCs);
        }

        var italicCs = properties.GetFirstChild<ItalicComplexScript>();
        if (italicCs is not null)
        {
            delta.ItalicComplexScript = OoxmlToken.IsOn(italicCs);
        }

        delta.FontSizeComplexScript = OoxmlMeasure.SignedHalfPointsOrUniversalToPoints(
            properties.GetFirstChild<FontSizeComplexScript>()?.Val?.InnerText);

        var underline = properties.GetFirstChild<Underline>();
        if (underline is not null)
        {
            var underlineValue = OoxmlToken.RawText(underline.Val);
            // A `w:u` with no val leaves the style unset but still goes on to read its colour.
            if (underlineValue is not null)
            {
                delta.Underline = UnderlineStyleToken(underlineValue);
            }

            // `w:u/@w:color` may be `auto` (use the run color) or a hex.
            var underlineColor = OoxmlToken.RawText(underline.Color);
            // A literal hex colour wins. `auto` or a missing colour falls through to the theme
            // attributes, but only when themeColors is supplied. If that also fails,
            // UnderlineColorSpecified stays false.
            if (underlineColor is not null &&
                !underlineColor.Equals("auto", StringComparison.OrdinalIgnoreCase))
            {
                delta.UnderlineColor = ColorRgb.FromHex(underlineColor);
                delta.UnderlineColorSpecified = true;
            }
            else if (themeColors is not null)
            {
                var themed = RunColorReader.ResolveThemeColor(
                    OoxmlToken.RawText(underline.ThemeColor),
                    OoxmlToken.RawText(underline.ThemeTint),
                    OoxmlToken.RawText(underline.ThemeShade),
                    themeColors);
                if (themed is { } themeUnderlineColor)
                {
                    delta.UnderlineColor = themeUnderlineColor;
                    delta.UnderlineColorSpecified = true;
                }
            }
        }

        var strike = properties.GetFirstChild<Strike>();
        if (strike is not null)
        {
            delta.Strikethrough = OoxmlToken.IsOn(strike);
        }

        var doubleStrike = properties.GetFirstChild<DoubleStrike>();
        if (doubleStrike is not null)
        {
            delta.DoubleStrikethrough = OoxmlToken.IsOn(doubleStrike);
        }

        var caps = properties.GetFirstChild<Caps>();
        if (caps is not null)
        {
            delta.Caps = OoxmlToken.IsOn(caps);
        }

        var smallCaps = properties.GetFirstChild<SmallCaps>();
        if (smallCaps is not null)
        {
            delta.SmallCaps = OoxmlToken.IsOn(smallCaps);
        }

        var vanish = properties.GetFirstChild<Vanish>();
        if (vanish is not null)
        {
            delta.Vanish = OoxmlToken.IsOn(vanish);
        }

        var color = properties.GetFirstChild<Color>();
        // Here the literal val is taken as hex whenever it is present. The theme attributes are
        // used only when val is missing.
        var hex = color?.Val?.Value;
        if (hex is not null)
        {
            delta.Color = ColorRgb.FromHex(hex);
            delta.ColorSpecified = true;
        }
        else if (color is not null && themeColors is not null)
        {
            var themed = RunColorReader.ResolveThemeColor(
                OoxmlToken.RawText(color.ThemeColor),
                OoxmlToken.RawText(color.ThemeTint),
                OoxmlToken.RawText(color.ThemeShade),
                themeColors);
            if (themed is { } themeColor)
            {
                delta.Color = themeColor;
                delta.ColorSpecified = true;
            }
        }

        // `highlight` and the `shd` highlight fallback below BOTH set
        // HighlightSpecified — a `shd`-only run has the same
        // highlight coverage as a named one.
        var highlight = FindElement(properties, "highlight");
        // The element is found by name, so it is read whether or not the SDK parsed it as a typed
        // Highlight. In the untyped case, val is taken from the first attribute whose local name
        // is val.
        if (highlight is not null)
        {
            delta.HighlightColor = RunColorReader.MapHighlight(
                highlight is Highlight h
                    ? OoxmlToken.RawText(h.Val)
                    : highlight.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value);
            delta.HighlightSpecified = true;
        }

        var shading = properties.GetFirstChild<Shading>();
        if (shading is not null)
        {
            // `w:shd` is the "OOXML highlight" fallback: an explicit
            // `highlight` wins, while the shading colour is always kept.
            var shadeColor = ColorRgb.FromHex(TableFormatReader.ReadShadingFill(shading));
            // If the fill does not parse to a colour, nothing changes, not even
            // HighlightSpecified.
            if (shadeColor is { } shade)
            {
                // This relies on highlight being read above. If that step produced no colour, the
                // shade becomes the highlight.
                delta.HighlightColor ??= shade;
                delta.HighlightSpecified = true;
                delta.ShadingColor = shade;
            }
        }

        var vert = OoxmlToken.RawText(properties.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.VerticalTextAlignment>()?.Val);
        if (vert is not null)
        {
            // Any other token, including `baseline`, maps to Baseline.
            delta.VertAlign = vert switch
            {
                "superscript" => VerticalAlignment.Superscript,
                "subscript" => VerticalAlignment.Subscript,
                _ => VerticalAlignment.Baseline,
            };
        }

        // `w:position` raises (+) / lowers (-) text in half points, with no
        // glyph resizing.
        delta.VerticalPositionPoints = OoxmlMeasure.SignedHalfPointsOrUniversalToPoints(
            properties.GetFirstChild<Position>()?.Val?.InnerText);

        // `w:spacing` is twips; the model carries points.
        if (OoxmlMeasure.SignedTwipsOrUniversalToPoints(
                properties.GetFirstChild<Spacing>()?.Val?.InnerText) is { } spacingPoints)
        {
            // CharacterSpacing is assigned only when the value converts, so an unparseable value
            // keeps any inherited spacing. For example, 40 twips becomes 2 points.
            delta.CharacterSpacing = spacingPoints;
        }

        // `w:w` is a percentage of the normal horizontal scale, clamped to
        // 600%. 100 is "no change", same as absent.
        var characterScaleText = properties.GetFirstChild<CharacterScale>()?.Val?.InnerText?.Trim();
        if (characterScaleText is { Length: > 0 })
        {
            // A trailing percent sign is stripped first. So `150%` becomes 150, which is stored as
            // 1.5, while 800 is clamped to 600 and stored as 6.0.
            var scaleText = characterScaleText.EndsWith('%')
                ? characterScaleText[..^1]
                : characterScaleText;
            // Zero, negative or unparseable scales leave CharacterScale unset.
            if (OoxmlMeasure.TryParseNumber(scaleText, out var scalePercent) && scalePercent > 0)
            {
                delta.CharacterScale = Math.Min(scalePercent, 600) / 100d;
            }
        }

        // `w:kern` is the minimum font size (half-points) at which this text
        // pair-kerns; absent means kerning applies at every size.
        delta.KerningThreshold = OoxmlMeasure.SignedHalfPointsOrUniversalToPoints(
            properties.GetFirstChild<Kern>()?.Val?.InnerText);

        // `w14:shadow` extends the run's ink below the baseline.
        delta.ShadowLineDescentPoints = RunShadowReader.ReadShadowLineDescent(properties);

        // Explicit setting only; the renderer resolves the effective
        // ligature set. OpenType-off modes always render plain.
        delta.Ligatures = openTypeFeatures ? RunLigaturesReader.ReadLigatures(properties) : null;

        var border = properties.GetFirstChild<Border>();
        if (border is not null)
        {
            // themeColors is passed on so that the border's theme colour can be resolved as well.
            delta.Border = RunBorderReader.ReadRunBorder(border, themeColors);
        }

        return delta;
    }

    /// <summary>
    /// Only WordprocessingML main-namespace elements match, so a `shadow` from another namespace
    /// (for example w14) is never mistaken for a main one. The first match wins.
    /// </summary>
    private static OpenXmlElement? FindElement(OpenXmlElement parent, string localName) =>
        parent.ChildElements.FirstOrDefault(e => e.LocalName == localName && e.NamespaceUri == "http://schemas.openxmlformats.org/wordprocessingml/2006/main");

    private static bool? ReadOnOffElement(OpenXmlElement parent, string localName)
    {
        var element = FindElement(parent, localName);
        if (element is null)
        {
            return null;
        }

        // When the SDK produced a typed on/off element, its value is interpreted directly.
        // Otherwise val is read from the raw attributes.
        if (element is OnOffType generated)
        {
            return OoxmlToken.IsOn(generated);
        }

        // A raw element with no readable val counts as on, because the presence of the element
        // alone switches the property on.
        return OoxmlToken.OnOff(element.GetAttributes().FirstOrDefault(a => a.LocalName == "val").Value) ?? true;
    }

    /// <summary>
    /// Whitespace-only names count as absent, so the font chains above move on to their next
    /// candidate.
    /// </summary>
    private static string? NonBlank(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value;

    /// <summary>
    /// Maps the <c>w:rFonts/@w:hint</c> token: absent means no hint,
    /// "eastAsia" and "cs" select their slot groups, and unknown values
    /// map to the default hint.
    /// </summary>
    private static FontHint? FontHintToken(string? hint) => hint switch
    {
        null => null,
        "eastAsia" => FontHint.EastAsia,
        "cs" => FontHint.ComplexScript,
        _ => FontHint.Default,
    };

    /// <summary>
    /// Maps an <c>w:u/@w:val</c> token to an underline style. Unknown future
    /// tokens fall back to a single underline.
    /// </summary>
    private static UnderlineStyle UnderlineStyleToken(string token) => token switch
    {
        "none" => UnderlineStyle.None,
        "single" => UnderlineStyle.Single,
        "words" => UnderlineStyle.Words,
        "double" => UnderlineStyle.Double,
        "thick" => UnderlineStyle.Thick,
        "dotted" => UnderlineStyle.Dotted,
        "dottedHeavy" => UnderlineStyle.DottedHeavy,
        "dash" => UnderlineStyle.Dash,
        "dashedHeavy" => UnderlineStyle.DashedHeavy,
        "dashLong" => UnderlineStyle.DashLong,
        "dashLongHeavy" => UnderlineStyle.DashLongHeavy,
        "dotDash" => UnderlineStyle.DotDash,
        "dashDotHeavy" => UnderlineStyle.DashDotHeavy,
        "dotDotDash" => UnderlineStyle.DotDotDash,
        "dashDotDotHeavy" => UnderlineStyle.DashDotDotHeavy,
        "wave" => UnderlineStyle.Wave,
        "wavyHeavy" => UnderlineStyle.WavyHeavy,
        "wavyDouble" => UnderlineStyle.WavyDouble,
        _ => UnderlineStyle.Single,
    };
}
