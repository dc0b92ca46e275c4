using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The table's leading run of header rows (§17.4.50 tblHeader), repeated at the top of each
/// continuation band. A table nested in a cell repeats no headers.
/// </summary>
internal sealed class RepeatedHeaderRows
{
    private readonly TableModel _table;
    private readonly int _count;

    public RepeatedHeaderRows(TableModel table, LayoutContext ctx)
    {
        _table = table;

        // Cell-nested tables never repeat their headers.
        _count = ctx.CellContentDepth > 0 ? 0 : CountHeaderRows(_table);
    }

    internal int Count => _count;

    // Places each visible header row with its leading gap and border reserve.
    internal void PlaceInto(
        TableFragmentProgress progress,
        RowBoundaryReserves reserves,
        double availableHeight)
    {
        for (int r = 0; r < _count; r++)
        {
            // Fully hidden header rows are skipped, and each gap is taken against the last row
            // actually placed.
            if (HiddenParagraphFilter.IsRowFullyHidden(_table.Rows[r]))
                continue;

            double gap = reserves.LeadingGap(r, progress.LastPlacedRow);
            var (frame, height, _, _, anchorPlacements) = progress.MeasureWholeRow(
                r,
                gap,
                reserves.LeadingBorder(r, progress.LastPlacedRow));

            progress.PlaceHeaderRow(r, frame, height, gap, anchorPlacements);
        }

        // A repeat that leaves the cursor at the band's bottom edge restarts at the band top
        // rather than resolving the next row against an empty band.
        if (progress.Consumed >= availableHeight - 0.01)
        {
            progress.RestartAtBandTop();
        }
    }

    private static int CountHeaderRows(TableModel table)
    {
        int count = 0;

        foreach (var row in table.Rows)
        {
            // Only the unbroken run of header rows from the first row counts; a header row after a
            // non-header row is not repeated.
            if (!row.Properties.IsHeader)
                break;

            count++;
        }

        return count;
    }
}
