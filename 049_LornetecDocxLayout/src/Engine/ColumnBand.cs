namespace Lornetec.Docx.Layout.Engine;

using Model;
using System.Collections.Generic;

// One section's horizontal column bands, resolved from its w:cols: the left edge and
// content width of each column within the container, in reading order. `w:space` is the
// gap after its column (the last column's is ignored), per the schema's "distance from
// this column to the next" semantics.
internal readonly record struct ColumnBand(double X, double Width, double SpaceAfter);

internal static class ColumnBandBuilder
{
    internal static IReadOnlyList<ColumnBand> BuildColumnBands(
        ColumnLayout columns, double containerX, double contentWidth)
    {
        var specs = columns.Columns;
        int count = specs.Count;
        double totalSpace = 0, fixedTotal = 0;
        int autoCount = 0;
        for (int i = 0; i < count; i++)
        {
            totalSpace += specs[i].SpaceAfter;
            // NaN marks an auto-width column; every other width counts as fixed.
            if (double.IsNaN(specs[i].Width)) autoCount++;
            else fixedTotal += specs[i].Width;
        }
        // Width semantics (verified against Word's pagination): each auto column's share
        // is the contentWidth remainder divided EVENLY across the auto columns — a mixed
        // fixed+auto section gives every auto column Word's distributeWidth figure
        // remainder/count, not a proportional remainder/containerWidth share. An
        // over-specified section clamps the remainder at zero.
        double autoWidth = autoCount > 0
            ? System.Math.Max(0, contentWidth - totalSpace - fixedTotal) / autoCount
            : 0;
        var bands = new ColumnBand[count];
        double x = containerX;
        for (int i = 0; i < count; i++)
        {
            double width = double.IsNaN(specs[i].Width) ? autoWidth : specs[i].Width;
            bands[i] = new ColumnBand(x, width, specs[i].SpaceAfter);
            // Every column's gap is added, including the last one's, but nothing reads x after the
            // loop, so the last gap has no effect.
            x += width + specs[i].SpaceAfter;
        }
        return bands;
    }

    // Footnote paragraphs lay out in <w:footnotePr>'s footnote-specific column count.
    // Extra columns split the container at Word's standalone default 36 pt gap
    // under even auto widths; the continuation separator spans this same full container,
    // not one of the narrowed columns.
    internal const double FootnoteColumnGap = 36;
    /// <summary>
    /// The width is clamped to at least 1 pt, so many columns in a narrow container never give a
    /// zero or negative width.
    /// </summary>
    internal static double FootnoteColumnWidth(double contentWidth, int columns)
        => columns > 1 ? System.Math.Max(1, (contentWidth - (columns - 1) * FootnoteColumnGap) / columns)
            : contentWidth;

    internal static IReadOnlyList<ColumnBand> BuildFootnoteColumnBands(
        double containerX, double contentWidth, int columns)
    {
        // A single column spans the whole container with no gap.
        if (columns <= 1) return [new ColumnBand(containerX, contentWidth, 0)];
        double width = FootnoteColumnWidth(contentWidth, columns);
        var specs = new ColumnSpec[columns];
        for (int i = 0; i < columns; i++)
            specs[i] = new ColumnSpec(width, i == columns - 1 ? 0 : FootnoteColumnGap);
        return BuildColumnBands(new ColumnLayout(specs, false), containerX, contentWidth);
    }
}
