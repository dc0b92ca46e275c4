using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Where a table's grid frame sits within a band. Shared by measurement and
/// placement so non-uniform flow widths cannot desynchronize the two.
/// </summary>
internal static class TableGridPlacement
{
    /// <summary>
    /// The band a table is fitted against for column widths.
    /// </summary>
    internal static BandFit FitToBand(TableModel table, LayoutBand band, LayoutContext ctx)
    {
        var justification = table.Properties.Justification;
        // Only left-justified tables take the indent; centred and right ones are placed by the
        // shift instead.
        double indent = justification == TableJustification.Left ? table.Properties.Indent : 0;
        bool legacyTopLevel = ctx.CellContentDepth == 0 && ctx.Compatibility.TableIndentAtCellContentEdge;

        double x = band.X + indent;
        var insets = TableFrameBuilder.ResolveBorderInsets(table);
        double leadingInset = TableBorderGeometry.LeadingCellResolvedLeft(table, in insets);
        double trailingInset = TableBorderGeometry.TrailingCellResolvedRight(table, in insets);
        // In legacy mode the band widens by each edge's larger of cell margin and half border;
        // otherwise it narrows by half the summed insets, e.g. 2pt and 4pt insets remove 3pt.
        double insetSplit = legacyTopLevel
            ? Math.Max(LeadingMargin(table), leadingInset / 2)
              + Math.Max(TrailingMargin(table), trailingInset / 2)
            : -(leadingInset + trailingInset) / 2;
        double width = band.Width - indent + insetSplit;
        // The pct base is the full band with the same split, leaving the indent out.
        return new BandFit(x, width, band.Width + insetSplit, justification, legacyTopLevel);
    }

    /// <summary>
    /// How far rows shift right so the grid frame honours its justification.
    /// </summary>
    internal static double OriginShift(
        TableModel table,
        TableJustification justification,
        bool legacyTopLevel,
        double alignmentSlack,
        double outerLeft,
        double outerRight)
    {
        // Centring splits the slack, so 20pt of slack with 4pt outer borders each side gives 10 -
        // 2 = 8 outside legacy mode.
        return justification switch
        {
            TableJustification.Center => legacyTopLevel
                ? alignmentSlack / 2 - outerLeft / 2
                : alignmentSlack / 2 - (outerLeft + outerRight) / 4,
            TableJustification.Right => legacyTopLevel
                ? alignmentSlack + TrailingMargin(table) - outerLeft / 2
                : alignmentSlack - (outerLeft + outerRight) / 2,
            _ => legacyTopLevel
                ? -(LeadingAnchor(table, outerLeft) + outerLeft / 2)
                : 0,
        };
    }

    private static double LeadingAnchor(TableModel table, double borderLeft) =>
        table.Properties.LegacyIndentAtGridline
            ? 0
            : Math.Max(LeadingMargin(table), borderLeft / 2);

    private static double LeadingMargin(TableModel table)
    {
        var cell = TableBorderGeometry.LeadingCell(table);
        // Without a leading cell the table's default left margin applies.
        return cell is null ? table.Properties.CellMargins.Left
            : cell.Properties.Margins.Resolve(table.Properties.CellMargins).Left;
    }

    private static double TrailingMargin(TableModel table)
    {
        var cell = TableBorderGeometry.TrailingCell(table);
        return cell is null ? table.Properties.CellMargins.Right
            : cell.Properties.Margins.Resolve(table.Properties.CellMargins).Right;
    }

    /// <summary>
    /// <see cref="X"/> is the gridline origin, <see cref="Width"/> the available
    /// width, and <see cref="PctBaseWidth"/> the base for <c>pct</c> column widths.
    /// </summary>
    internal readonly record struct BandFit(double X, double Width, double PctBaseWidth, TableJustification Justification, bool LegacyTopLevel);
}
