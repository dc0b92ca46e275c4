using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Qpdf.Models;
using UglyToad.PdfPig.Fonts.Standard14Fonts;

namespace Lornetec.Sweeper.Engine.Bundle;

/// <summary>
/// Text widths in the standard PDF fonts, from their Adobe font metrics (widths in 1/1000 em).
/// A character the font's standard encoding lacks counts as half an em.
/// </summary>
internal static class StandardFontMetrics
{
    private const double MissingWidth = 500;

    private static readonly Dictionary<QPdfStandardFont, Dictionary<int, double>> Widths = new()
    {
        [QPdfStandardFont.Helvetica] = Load(Standard14Font.Helvetica),
        [QPdfStandardFont.HelveticaBold] = Load(Standard14Font.HelveticaBold),
        [QPdfStandardFont.Courier] = Load(Standard14Font.Courier),
        [QPdfStandardFont.TimesRoman] = Load(Standard14Font.TimesRoman),
    };

    /// <summary>
    /// Width of the text in points when set in <paramref name="font"/> at <paramref name="size"/> points.
    /// </summary>
    public static double MeasureText(QPdfStandardFont font, double size, string text)
    {
        var widths = Widths[font];
        var total = text.Sum(c => widths.TryGetValue(c, out var width) ? width : MissingWidth);
        return total * size / 1000.0;
    }

    private static Dictionary<int, double> Load(Standard14Font font)
    {
        var widths = new Dictionary<int, double>();
        foreach (var metric in Standard14.GetAdobeFontMetrics(font).CharacterMetrics.Values)
        {
            if (metric.CharacterCode >= 0)
            {
                widths[metric.CharacterCode] = metric.Width.X;
            }
        }

        return widths;
    }
}
