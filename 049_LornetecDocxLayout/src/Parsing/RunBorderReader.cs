/*
 * Converts a WordprocessingML run border element into a RunBorder record with style, width,
 * spacing, color, and frame and shadow flags, and reports how much room a border reserves beside a
 * line.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Units;

namespace Lornetec.Docx.Layout.Parsing;

internal static class RunBorderReader
{
    internal static RunBorder? ReadRunBorder(DocumentFormat.OpenXml.Wordprocessing.Border border, ThemeColors? themeColors = null)
    {
        TableBorderStyle style = TableFormatReader.ClassifyBorderStyle(OoxmlToken.RawText(border.Val));

        // A None style short-circuits to an all-zero border with no color, ignoring any size,
        // space or color attributes on the element.
        if (style == TableBorderStyle.None)
        {
            return new RunBorder(TableBorderStyle.None, 0, 0, null, false, false);
        }

        double width = OoxmlMeasure.EighthPointsToPoints(border.Size?.InnerText, 0);
        // Space is read as a plain number and falls back to 0 when it is absent or does not parse,
        // just as width falls back to 0.
        double space = OoxmlMeasure.TryParseNumber(border.Space?.InnerText, out double spacePoints) ? spacePoints : 0;
        string? explicitColor = border.Color?.Value;
        string? color;

        if (!string.IsNullOrWhiteSpace(explicitColor) && !explicitColor.Equals("auto", StringComparison.OrdinalIgnoreCase))
        {
            color = explicitColor.ToUpperInvariant();
        }
        else if (explicitColor is null && themeColors is { })
        {
            // Theme colors are consulted only when the color attribute is missing altogether; an
            // explicit "auto" or blank value yields null even when theme colors are supplied.
            ColorRgb? themed = RunColorReader.ResolveThemeColor(OoxmlToken.RawText(border.ThemeColor), OoxmlToken.RawText(border.ThemeTint), OoxmlToken.RawText(border.ThemeShade), themeColors);

            color = themed is ColorRgb resolved
                ? $"{resolved.R:X2}{resolved.G:X2}{resolved.B:X2}"
                : null;
        }
        else
        {
            color = null;
        }

        bool frame = OoxmlToken.OnOff(border.Frame?.InnerText) ?? false;
        bool shadow = OoxmlToken.OnOff(border.Shadow?.InnerText) ?? false;

        return new RunBorder(style, width, space, color, frame, shadow);
    }

    internal static double BorderLineReservation(RunBorder border)
    {
        // Width plus space, so a 0.5 point line with 4 points of space reserves 4.5 points.
        return border.WidthPoints + border.SpacePoints;
    }
}
