using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables.Alignment;

/// <summary>
/// Finds valid row split boundaries for tables in a composite table.
/// Boundaries are stored as the index of the row whose bottom edge is the split point.
/// </summary>
internal static class TableSplitBoundaryFinder
{
    /// <summary>
    /// Finds the valid split boundaries for the specified tables.
    /// </summary>
    public static SplitBoundaries Find(IEnumerable<TaBodyTable> tables)
    {
        // Table ids must be unique, because ToDictionary throws on a duplicate key.
        return new SplitBoundaries(
            tables.ToDictionary(
                table => table.Id,
                table => FindTableBoundaries(table.Table)));
    }

    private static HashSet<int> FindTableBoundaries(IReadOnlyXElement table)
    {
        var rows = table.Elements(XNames.W.tr).ToList();
        var boundaries = new HashSet<int>();

        // The last row never becomes a boundary, so a table with zero or one row gets an empty
        // set.
        for (int row = 0; row < rows.Count - 1; row++)
        {
            // A row is recorded only when no vertically merged cell in it overlaps a "continue"
            // cell in the next row.
            if (!RowBoundaryCanSplit(rows[row], rows[row + 1]))
            {
                boundaries.Add(row);
            }
        }

        return boundaries;
    }

    private static bool RowBoundaryCanSplit(IReadOnlyXElement upperRow, IReadOnlyXElement lowerRow)
    {
        // Any vMerge value counts on the upper side, whether it starts or continues a merge. Only
        // "continue" counts on the lower side.
        var upperRowCells = GetRowCells(upperRow).Where(cell => cell.VMerge is not null).ToList();
        var lowerRowCells = GetRowCells(lowerRow).Where(cell => cell.VMerge == "continue").ToList();

        return upperRowCells.Any(
            upper => lowerRowCells.Any(
                lower => OverlapsHorizontally(upper.StartColumn, upper.EndColumn, lower.StartColumn, lower.EndColumn)));
    }

    private static IEnumerable<(int StartColumn, int EndColumn, string? VMerge)> GetRowCells(
        IReadOnlyXElement row)
    {
        // Zip stops at the shorter sequence, so cells without a span are dropped.
        return row.Elements(XNames.W.tc).Zip(
            CellUtils.GetRowCellSpans(row),
            (cell, span) => (span.Item1, span.Item2, CellUtils.GetVMerge(cell)));
    }

    private static bool OverlapsHorizontally(int leftStart, int leftEnd, int rightStart, int rightEnd)
    {
        // End columns are exclusive. For example, spans [0,2) and [2,3) touch but do not overlap,
        // while [0,2) and [1,3) overlap.
        return leftStart < rightEnd && rightStart < leftEnd;
    }
}
