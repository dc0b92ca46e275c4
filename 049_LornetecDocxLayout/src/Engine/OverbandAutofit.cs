using System;
using System.Linq;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Overband autofit: a table whose preferred width exceeds the printable
/// band is redistributed, with widths proportional to each column's
/// minimum-content width.
/// </summary>
internal static class OverbandAutofit
{
    /// <summary>Cap on a redistributed table's total width, in points
    /// (22 x 72).</summary>
    public const double MaxTableWidthPoints = 22 * 72;

    /// <summary>
    /// The first row's exception preferred width when present, else the
    /// table's preferred width.
    /// </summary>
    public static TableWidthValue EffectiveWidth(TableModel table)
        => table.Rows.Count > 0 && table.Rows[0].Properties.ExceptionPreferredWidth is { } w
            ? w
            : table.Properties.Width;

    /// <summary>
    /// True when <paramref name="effectiveWidth"/> is a dxa width strictly
    /// above a finite <paramref name="band"/>; <paramref name="demand"/> is
    /// then that width, else 0.
    /// </summary>
    public static bool TryGetDemand(TableWidthValue effectiveWidth, double band, out double demand)
    {
        // An unbounded or NaN band never produces demand, so no redistribution happens.
        if (!double.IsFinite(band))
        {
            demand = 0;
            return false;
        }

        // Only dxa widths are compared; pct and auto widths never count as exceeding the band.
        if (IsDxaAboveBand(effectiveWidth, band))
        {
            demand = effectiveWidth.Value;
            return true;
        }

        demand = 0;
        return false;
    }

    /// <summary>A dxa width strictly above the printable band.</summary>
    private static bool IsDxaAboveBand(TableWidthValue width, double band) => width.Type == TableWidthType.Dxa && width.Value > band;

    /// <summary>
    /// Redistributes <paramref name="tableWidth"/> (the larger of
    /// <paramref name="demand"/> and the total minimum width, capped at
    /// <see cref="MaxTableWidthPoints"/>) across the grid in proportion to
    /// <paramref name="minContent"/>; an all-zero-min table splits evenly.
    /// </summary>
    public static double[] Distribute(double[] minContent, double demand, out double tableWidth)
    {
        double totalMin = minContent.Sum();
        // The table never shrinks below its total minimum width, and it never exceeds 1584 points.
        // For example, mins of 100 and 300 (total 400) with a demand of 800 give a width of 800.
        tableWidth = Math.Min(MaxTableWidthPoints, Math.Max(demand, totalMin));

        var widths = new double[minContent.Length];
        // This branch covers an empty grid and one whose minimum widths are all zero.
        if (totalMin <= 0)
        {
            // Math.Max keeps an empty grid from dividing by zero, and the empty array is returned.
            Array.Fill(widths, tableWidth / Math.Max(1, widths.Length));
            return widths;
        }

        // totalMin is positive here. In the example, factor = 800 / 400 = 2, so the widths are 200
        // and 600 and sum to tableWidth.
        double factor = tableWidth / totalMin;
        for (int i = 0; i < widths.Length; i++) widths[i] = minContent[i] * factor;
        return widths;
    }

    /// <summary>
    /// The page width less the table grid's x offset.
    /// </summary>
    public static double WalkLimit(PageSetup page, double tableGridX) => page.Width - tableGridX;
}
