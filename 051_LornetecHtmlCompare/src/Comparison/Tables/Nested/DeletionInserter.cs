using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.BipartiteMatching.Graph;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Comparison.Tables.Nested;

/// <summary>
/// Inserts deleted table/cell elements into the merged right-side output.
/// </summary>
internal static class DeletionInserter
{
    /// <summary>
    /// Inserts a deleted standalone logical cell near the corresponding left position.
    /// Prefers the same row and column index when available, otherwise falls back to
    /// the last cell in the last row of the merged right-side table.
    /// </summary>
    public static void InsertDeletedCell(HtmlTable rightTable, HtmlTableCell deletedCell, int targetRow, int targetCol)
    {
        // A row or column index outside the table, negative included, yields null here and sends
        // the cell to the fallback instead of throwing.
        var row = rightTable.Rows.ElementAtOrDefault(targetRow);
        var cell = row?.Cells.ElementAtOrDefault(targetCol);
        if (cell is not null)
        {
            cell.Add(deletedCell);
            return;
        }

        // Fallback: insert into last cell of last row
        var lastRow = rightTable.Rows.LastOrDefault();
        var lastCell = lastRow?.Cells.LastOrDefault();
        if (lastCell is null)
        {
            // A right table with no rows, or whose last row has no cells, drops the deleted cell
            // silently.
            return;
        }

        lastCell.Add(deletedCell);
    }

    /// <summary>
    /// Inserts a deleted nested table into the last cell of the last row of the right-side table.
    /// Warning: Calling this method causes side effects to the passed instance.
    /// </summary>
    public static void InsertDeletedTable(HtmlTable rightTable, HtmlTable deletedTable)
    {
        var rightContainer = rightTable.Rows.LastOrDefault()?.Cells.LastOrDefault();
        if (rightContainer is null)
        {
            // As for cells, when there is no last cell the deleted table is not inserted.
            return;
        }

        rightContainer.Add(deletedTable);
    }

    /// <summary>
    /// Finds the best right-side origin cell for anchoring a deleted content run.
    /// Prefers same row index, then same column index, then any aligned cell.
    /// </summary>
    public static (int rowIndex, int colIndex)? FindBestCellAnchor(
        IEnumerable<NestedCellNode> alignedCells,
        int rowIndex,
        int colIndex)
    {
        // Row beats column: for rowIndex 1, colIndex 2 and cells (0,2),(1,0), the result is (1,0).
        // The sequence may be enumerated three times.
        var sameRow = alignedCells.FirstOrDefault(c => c.RowIndex == rowIndex);
        if (sameRow is not null)
        {
            return (sameRow.RowIndex, sameRow.ColIndex);
        }

        var sameCol = alignedCells.FirstOrDefault(c => c.ColIndex == colIndex);
        if (sameCol is not null)
        {
            return (sameCol.RowIndex, sameCol.ColIndex);
        }

        var first = alignedCells.FirstOrDefault();
        return first is not null ? (first.RowIndex, first.ColIndex) : null;
    }
}
