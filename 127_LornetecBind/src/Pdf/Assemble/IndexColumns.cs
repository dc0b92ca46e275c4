/*
 * Estimates how wide index columns must be from per-character advance widths in thousandths of an
 * em, then splits a table width in twips among the columns. Need turns a cell's text into points
 * through GlyphWidth. Widths takes one such value per column, with null marking the column that
 * receives the leftover space.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>Automatic width for the index columns, from a recorded advance-width table (not a line
/// rasterizer).</summary>
public static class IndexColumns
{
    /// <summary>
    /// Need multiplies by Safety, and by Bold for bold text, then adds CellPadPt once per cell.
    /// </summary>
    public const double Safety = 1.02;
    public const double Bold = 1.15;
    public const double CellPadPt = 2d;
    /// <summary>
    /// Indexed by code point minus 0x20, covering 0x20 through 0x7E in 95 entries.
    /// </summary>
    private static readonly int[] TimesWidths =
    [
        250,333,408,500,500,833,778,333,333,333,500,564,250,333,250,278,
        500,500,500,500,500,500,500,500,500,500,278,278,564,564,564,444,
        921,722,667,667,722,611,556,722,722,333,389,722,611,889,722,722,
        556,722,667,556,611,722,722,944,722,722,611,333,278,333,469,500,
        333,444,500,444,500,444,333,500,500,278,278,500,278,778,500,500,
        500,500,333,389,278,500,500,722,500,500,444,480,200,480,541,
    ];
    private static readonly int[] HelveticaWidths =
    [
        278,278,355,556,556,889,667,222,333,333,389,584,278,333,278,278,
        556,556,556,556,556,556,556,556,556,556,278,278,584,584,584,556,
        1015,667,667,722,722,667,611,778,722,278,500,667,556,833,722,778,
        667,778,722,667,611,722,667,944,667,667,611,278,278,278,469,556,
        333,556,556,500,556,556,278,556,556,222,222,500,222,833,556,556,
        556,556,333,500,278,556,500,722,500,500,500,334,260,334,584,
    ];

    public const int RecordedGlyphs = 96;

    public static int GlyphWidth(
        TemplateFont font,
        int cp,
        IReadOnlyList<int>? widths = null
    )
    {
        // ea sets a floor for wide glyphs: 1500 for the emoji ranges, 1000 for Hangul or anything
        // outside the narrow set, otherwise 0.
        var emoji = cp >= 0x1F000 || cp is >= 0x2600 and <= 0x27BF;
        var hangul = cp is >= 0x1100 and <= 0x11FF
            || cp is >= 0x3130 and <= 0x318F
            || cp is >= 0xAC00 and <= 0xD7AF;
        var narrow = cp < 0x2000 || cp is 0x2013 or (>= 0x2018 and <= 0x201F);
        int ea = emoji ? 1500 : (hangul || !narrow ? 1000 : 0);
        // A supplied table uses slots 0–94 for 0x20–0x7E and slot 95 for the en dash, so it needs
        // 96 entries; any other code point gets the larger of the table's widest entry and ea.
        if (widths is not null)
        {
            if (cp is >= 0x20 and <= 0x7E)
            {
                return widths[cp - 0x20];
            }

            if (cp == 0x2013)
            {
                return widths[0x7E - 0x20 + 1];
            }

            return Math.Max(widths.Max(), ea);
        }

        if (ea > 0)
        {
            return ea;
        }

        // Courier gives 600 to every code point that has no ea width.
        if (font == TemplateFont.Courier)
        {
            return 600;
        }
        if (cp is >= 0x20 and <= 0x7E)
        {
            return (font == TemplateFont.Times ? TimesWidths : HelveticaWidths)
                [cp - 0x20];
        }
        if (cp == 0x2013)
        {
            return 556;
        }
        if (cp is >= 0x2018 and <= 0x201F)
        {
            return 500;
        }
        // Reached by control characters and by non-ASCII code points below 0x2000, such as é
        // (0xE9).
        return 750;
    }

    /// <summary>
    /// Sums in long before scaling; e.g. "Tab" in Helvetica at 10 pt is 611+556+556 = 1723, times
    /// 10 × 1.02 / 1000 gives 17.57, plus 2 gives 19.57 pt.
    /// </summary>
    public static double Need(
        string text,
        TemplateFont font,
        double sizePt,
        bool bold = false,
        IReadOnlyList<int>? widths = null
    ) =>
        text
            .EnumerateRunes()
            .Sum(r => (long)GlyphWidth(font, r.Value, widths)) *
            sizePt *
            Safety *
            (bold ? Bold : 1d) /
            1000d +
        CellPadPt;

    /// <summary>
    /// Points become twips at 20 per point. Each narrow column is capped at min(30%, 60%/count) of
    /// the total, so together they take at most 60%. The first null column gets the remainder, and
    /// any later null stays 0. E.g. 9000 twips with [19.57, null, 40, 30]: the cap is 1800, the
    /// widths are 392, 0, 800 and 600, and the null column gets 7208.
    /// </summary>
    public static int[] Widths(IReadOnlyList<double?> needPt, int totalTwips)
    {
        var narrow = needPt.Count(n => n.HasValue);
        var identCap = (int)Math.Truncate(totalTwips * Math.Min(0.30, 0.6 / Math.Max(1, narrow)));
        var widths = needPt
            .Select(n => n.HasValue ? Math.Min(identCap, (int)Math.Ceiling(n.Value * 20)) : 0)
            .ToArray();
        var wide = needPt.ToList().FindIndex(n => !n.HasValue);
        widths[wide] = totalTwips - widths.Sum();
        return widths;
    }
}
