using System;
using System.Linq;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Units;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Table-format parsers for the table box model: border elements
/// (<w:tblBorders>, <w:tcBorders>), margin elements
/// (<w:tblCellMar>, <w:tcMar>), cell shading and cell vertical
/// alignment.
/// </summary>
internal static class TableFormatReader
{
    /// <summary>Whether a cell-borders element declares an inside horizontal or vertical border.</summary>
    public static bool HasInsideCellBorders(W.TableCellBorders? cellBorders) =>
        cellBorders?.InsideHorizontalBorder is not null || cellBorders?.InsideVerticalBorder is not null;

    /// <summary>
    /// Reads a table-level <w:tblBorders> element into the six-edge
    /// border model. Left falls back to w:start and right to w:end.
    /// </summary>
    /// <param name="borders">`w:tblBorders` element, or null when absent.</param>
    /// <param name="themeColors">Document theme for themeColor/themeTint/
    /// themeShade border colours.</param>
    public static TableBorders ReadTableBorders(
        W.TableBorders borders,
        ThemeColors themeColors = null) => borders is null ? null :
        new TableBorders
        {
            Top = ReadBorder(borders.TopBorder, themeColors),
            Left = ReadBorder((W.BorderType)borders.LeftBorder ?? borders.StartBorder, themeColors),
            Bottom = ReadBorder(borders.BottomBorder, themeColors),
            Right = ReadBorder((W.BorderType)borders.RightBorder ?? borders.EndBorder, themeColors),
            InsideHorizontal = ReadBorder(borders.InsideHorizontalBorder, themeColors),
            InsideVertical = ReadBorder(borders.InsideVerticalBorder, themeColors),
        };

    /// <summary>
    /// Cell-level parallel of <see cref="ReadTableBorders"/> reading
    /// <w:tcBorders> into the four-edge cell border model.
    /// </summary>
    public static TableCellBorders ReadCellBorders(
        W.TableCellBorders borders,
        ThemeColors themeColors = null) => borders is null ? null :
        new TableCellBorders
        {
            Top = ReadBorder(borders.TopBorder, themeColors),
            Left = ReadBorder((W.BorderType)borders.LeftBorder ?? borders.StartBorder, themeColors),
            Bottom = ReadBorder(borders.BottomBorder, themeColors),
            Right = ReadBorder((W.BorderType)borders.RightBorder ?? borders.EndBorder, themeColors),
        };

    /// <summary>
    /// Uppercase RRGGBB fill colour of a <w:shd> element, or null when the
    /// element is absent, `w:val="nil"`, or no colour resolves.
    /// `solid` paints the pattern colour (black when unresolved); `pctN`
    /// patterns blend the pattern colour over the fill (white when
    /// unresolved); every other value uses the fill as-is.
    ///
    /// Explicit hexes win; theme colours are consulted only when the hex
    /// attribute is absent and a theme is available.
    /// </summary>
    /// <param name="shading">`w:shd` element, or null for no shading.</param>
    /// <param name="themeColors">Document theme for themeColor/themeFill
    /// resolution; null skips theme resolution.</param>
    public static string ReadShadingFill(W.Shading shading,
        ThemeColors themeColors = null)
    {
        if (shading is null)
        {
            return null;
        }

        string val = OoxmlToken.RawText(shading.Val);
        // nil means no shading at all. It returns null before any colour is resolved, even if
        // colour attributes are present.
        if (val == "nil")
        {
            return null;
        }

        ColorRgb? color = ResolveRgbHex(
            shading.Color?.Value, shading.ThemeColor, shading.ThemeTint,
            shading.ThemeShade, themeColors);
        ColorRgb? fill = ResolveRgbHex(
            shading.Fill?.Value, shading.ThemeFill, shading.ThemeFillTint,
            shading.ThemeFillShade, themeColors);
        // solid paints the pattern colour. A pctN pattern lays that share of the pattern colour
        // over the fill. Any other value, clear included, shows only the fill. Because of that, a
        // clear shading with a missing fill returns null and not white.
        ColorRgb? resolved =
            (val == "solid") ? (color ?? ColorRgb.Black) :
            (TryParsePercentPattern(val, out double share))
                ? Mix(color ?? ColorRgb.Black, fill ?? ColorRgb.White, share)
                : fill;
        if (resolved is not { } hex)
        {
            return null;
        }

        // The colour is formatted as two uppercase hex digits per channel, so the result is always
        // six characters.
        return $"{hex.R:X2}{hex.G:X2}{hex.B:X2}";
    }

    /// <summary>
    /// An explicit hex that parses always wins. The theme is consulted only when the attribute is
    /// absent altogether. A present but unparsable value such as "auto" therefore yields null and
    /// does not fall back to the theme.
    /// </summary>
    private static ColorRgb? ResolveRgbHex(string value,
        OpenXmlSimpleType theme, OpenXmlSimpleType tint,
        OpenXmlSimpleType shade, ThemeColors themeColors) =>
        (ColorRgb.FromHex(value) is { } hex)
            ? hex
            : (value is null && themeColors is not null)
                ? RunColorReader.ResolveThemeColor(
                    OoxmlToken.RawText(theme),
                    OoxmlToken.RawText(tint),
                    OoxmlToken.RawText(shade), themeColors)
                : null;

    private static bool TryParsePercentPattern(string val, out double share)
    {
        share = 0;
        // A value like "pct" with no number, or "pctX", is not a percent pattern. It falls through
        // to the plain fill. A negative number such as pct-5 still parses and is clamped to 0
        // below.
        if (val is null || !val.StartsWith("pct", StringComparison.Ordinal) ||
            !int.TryParse(val.AsSpan(3), out int percent))
        {
            return false;
        }

        // pct12/37/62/87 stand for the eighth steps 12.5%, 37.5%, 62.5% and
        // 87.5%.
        share = percent switch
        {
            12 => 0.125,
            37 => 0.375,
            62 => 0.625,
            87 => 0.875,
            _ => Math.Clamp(percent, 0, 100) / 100.0
        };
        return true;
    }

    private static ColorRgb Mix(ColorRgb color, ColorRgb fill, double share) =>
        new(Blend(color.R, fill.R, share), Blend(color.G, fill.G, share), Blend(color.B, fill.B, share));

    /// <summary>
    /// The channel moves from the fill toward the colour by the given share, rounding half away
    /// from zero. For example, pct25 with black over white gives 255 + round(0.25 * (0 - 255)) =
    /// 255 - 64 = 191 (BF). The share is always between 0 and 1, so the clamp keeps the result
    /// inside the byte range.
    /// </summary>
    private static byte Blend(byte colorChannel, byte fillChannel, double share) =>
        (byte)Math.Clamp(fillChannel + Math.Round(share * (colorChannel - fillChannel),
            MidpointRounding.AwayFromZero), 0, 255);

    /// <summary>
    /// Per-edge padding override of a margin element (<w:tblCellMar>,
    /// <w:tcMar>: child edges
    /// <w:top>/<w:start>/<w:left>/<w:bottom>/<w:end>/<w:right>, w:w twips,
    /// w:type=dxa). Unset edges stay null.
    /// </summary>
    public static CellMarginOverride ReadCellMargins(OpenXmlElement container)
    {
        if (container is null)
        {
            // A null container gives the default override, without walking any children.
            return default;
        }

        double? top = null;
        double? left = null;
        double? bottom = null;
        double? right = null;
        // The edges are read in document order, so a later duplicate overrides an earlier one.
        // Left and start share one slot, as do right and end, so whichever appears last wins.
        foreach (OpenXmlElement edge in container.ChildElements)
        {
            switch (edge.LocalName)
            {
                case "top":
                    top = ReadTwipMeasure(edge);
                    break;
                case "left":
                case "start":
                    left = ReadTwipMeasure(edge);
                    break;
                case "bottom":
                    bottom = ReadTwipMeasure(edge);
                    break;
                case "right":
                case "end":
                    right = ReadTwipMeasure(edge);
                    break;
            }
        }

        return new CellMarginOverride(left, top, right, bottom);
    }

    /// <summary>
    /// Vertical alignment of a <w:vAlign> element: center and bottom map
    /// to their values, anything else to top. A missing element yields null.
    /// </summary>
    public static TableCellVerticalAlignment? ReadCellVerticalAlignment(
        W.TableCellVerticalAlignment vAlign)
    {
        if (vAlign is null)
        {
            return null;
        }

        // A missing or unrecognised w:val falls to Top, while a missing element returns null
        // above. Callers can therefore tell an explicit top alignment from inheritance.
        return OoxmlToken.RawText(vAlign.Val) switch
        {
            "center" => TableCellVerticalAlignment.Center,
            "bottom" => TableCellVerticalAlignment.Bottom,
            _ => TableCellVerticalAlignment.Top
        };
    }

    /// <summary>
    /// Signed measure of a w:w/w:type element in points; a w:type other than
    /// dxa yields null.
    /// </summary>
    private static double? ReadTwipMeasure(OpenXmlElement element)
    {
        string type = null;
        string width = null;
        // Attributes are matched by local name only, whatever their namespace. If a name repeats,
        // the last value is kept.
        foreach (OpenXmlAttribute attribute in element.GetAttributes())
        {
            if (attribute.LocalName == "type")
            {
                type = attribute.Value;
            }
            else if (attribute.LocalName == "w")
            {
                width = attribute.Value;
            }
        }

        // A missing w:type counts as dxa. Types such as pct or auto give null, so that edge stays
        // unset rather than being read as a wrong measure.
        return (type is null or "dxa")
            ? OoxmlMeasure.SignedTwipsOrUniversalToPoints(width)
            : null;
    }

    /// <summary>
    /// Classification of a single border element: style (see
    /// <see cref="ClassifyBorderStyle"/>), width from w:sz in eighth points,
    /// and an uppercase hex colour from w:color or, when that attribute is
    /// absent, from the theme colour.
    /// </summary>
    public static TableBorder? ReadBorder(W.BorderType border,
        ThemeColors themeColors = null)
    {
        if (border is null)
        {
            return null;
        }

        TableBorderStyle style = ClassifyBorderStyle(OoxmlToken.RawText(border.Val));
        // An explicit nil or none is returned as a non-null border with no width or colour. The
        // overlay methods then treat it as set, so it removes a border inherited from the under
        // side instead of letting it show through.
        if (style == TableBorderStyle.None)
        {
            return new TableBorder(TableBorderStyle.None, 0, null);
        }

        // w:sz measures in eighths of a point; missing falls back to 0.
        double logical = OoxmlMeasure.EighthPointsToPoints(border.Size?.InnerText, 0);

        string hex = border.Color?.Value;
        string color;
        // Blank and "auto" colours are not copied. As with shading, a theme colour is used only
        // when w:color is absent, so "auto" ends with a null colour even when a theme is given.
        if (!string.IsNullOrWhiteSpace(hex) && !hex.Equals("auto", StringComparison.OrdinalIgnoreCase))
        {
            color = hex.ToUpperInvariant();
        }
        else if (hex is null && themeColors is not null &&
                 RunColorReader.ResolveThemeColor(
                     OoxmlToken.RawText(border.ThemeColor),
                     OoxmlToken.RawText(border.ThemeTint),
                     OoxmlToken.RawText(border.ThemeShade), themeColors) is { } themed)
        {
            color = $"{themed.R:X2}{themed.G:X2}{themed.B:X2}";
        }else{
            color = null;
        }

        return new TableBorder(style, logical, color);
    }

    /// <summary>
    /// ST_Border vocabulary split: nil/none map to None, the recognised
    /// multi-line and dash values to their styles, and every other value
    /// (including null) to Single.
    /// </summary>
    public static TableBorderStyle ClassifyBorderStyle(string val) => val switch
    {
        "nil" or "none" => TableBorderStyle.None,
        "double" => TableBorderStyle.Double,
        "dotted" => TableBorderStyle.Dotted,
        "dashed" => TableBorderStyle.Dashed,
        "dotDash" => TableBorderStyle.DotDash,
        "dotDotDash" => TableBorderStyle.DotDotDash,
        "dashSmallGap" => TableBorderStyle.DashSmallGap,
        "triple" => TableBorderStyle.Triple,
        "thinThickSmallGap" => TableBorderStyle.ThinThickSmallGap,
        "thickThinSmallGap" => TableBorderStyle.ThickThinSmallGap,
        "thinThickThinSmallGap" => TableBorderStyle.ThinThickThinSmallGap,
        "thinThickMediumGap" => TableBorderStyle.ThinThickMediumGap,
        "thickThinMediumGap" => TableBorderStyle.ThickThinMediumGap,
        "thinThickThinMediumGap" => TableBorderStyle.ThinThickThinMediumGap,
        "thinThickLargeGap" => TableBorderStyle.ThinThickLargeGap,
        "thickThinLargeGap" => TableBorderStyle.ThickThinLargeGap,
        "thinThickThinLargeGap" => TableBorderStyle.ThinThickThinLargeGap,
        _ => TableBorderStyle.Single
    };

    /// <summary>
    /// Per-edge overlay of borders: the over side wins per edge where set,
    /// otherwise the under side is kept. A null side yields the other.
    /// </summary>
    public static TableBorders OverlayTableBorders(
        TableBorders under, TableBorders over)
    {
        // If both sides are null, this returns null. When only one side is present, that instance
        // is returned as is rather than copied.
        if (over is null)
        {
            return under;
        }

        if (under is null)
        {
            return over;
        }

        return new TableBorders
        {
            Top = over.Top ?? under.Top,
            Left = over.Left ?? under.Left,
            Bottom = over.Bottom ?? under.Bottom,
            Right = over.Right ?? under.Right,
            InsideHorizontal = over.InsideHorizontal ?? under.InsideHorizontal,
            InsideVertical = over.InsideVertical ?? under.InsideVertical
        };
    }

    /// <summary>
    /// Cell-level parallel of <see cref="OverlayTableBorders"/>.
    /// </summary>
    public static TableCellBorders OverlayCellBorders(
        TableCellBorders under, TableCellBorders over)
    {
        // This follows the same null rules as the table-level overlay: the present side is
        // returned unchanged, and null comes back when both are null.
        if (over is null)
        {
            return under;
        }

        if (under is null)
        {
            return over;
        }

        return new TableCellBorders
        {
            Top = over.Top ?? under.Top,
            Left = over.Left ?? under.Left,
            Bottom = over.Bottom ?? under.Bottom,
            Right = over.Right ?? under.Right
        };
    }
}
