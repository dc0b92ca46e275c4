/*
 * Turns an aligned pair of tables into a grid of per-cell diff operations. Build visits every row
 * and column of the aligned result and asks GetDiffCell to classify the left and right entries at
 * that position by their runtime types. Each classified position becomes a DiffCell holding the
 * source cells, the chosen operation and a column span from ColSpanCalculator. Positions where
 * neither side holds a real cell stay null in the returned grid.
 */
using Lornetec.Html.Compare.Comparison.Tables.Adapter;
using Lornetec.TableDiff;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Html.Compare.Comparison.Tables
{
    /// <summary>
    /// A cell in a table diff.
    /// </summary>
    public record DiffCell(
        TableCell? LeftParent,
        TableCell? RightParent,
        CellOperation Operation,
        int EffectiveColSpan
    );


    /// <summary>
    /// Creates a diff of tables using cell operations.
    /// </summary>
    internal static class DiffCellBuilder
    {
        /// <summary>
        /// Builds the table diff operation of each cell of <paramref name="result"/>.
        /// </summary>
        /// <param name="result"></param>
        public static CellArray<DiffCell> Build(DiffTableResult result)
        {
            // The grid matches the aligned result's dimensions, and its entries start as null
            // until a real cell is found.
            var diffCells = new DiffCell[result.RowCount, result.ColCount];

            var indices = Utilities.NetStandard.Extensions.EnumerableExtensions.Product(Enumerable.Range(0, result.RowCount), Enumerable.Range(0, result.ColCount));

            foreach (var (i, j) in indices)
            {
                var diffCell = GetDiffCell(result, i, j);
                // A null from GetDiffCell means neither side has a real cell here, so the slot is
                // left empty and later row building drops it.
                if (diffCell != null)
                    diffCells[i, j] = diffCell;
            }

            return new CellArray<DiffCell>(diffCells);
        }

        private static DiffCell? GetDiffCell(DiffTableResult result, int row, int col)
        {
            var leftCell = result.LeftCells[row, col];
            var rightCell = result.RightCells[row, col];

            var effectiveColSpan = ColSpanCalculator.GetEffectiveColSpan(result, row, col);

            // Cases are tried from top to bottom, so the first pattern that fits decides the
            // operation.
            switch (leftCell, rightCell)
            {
                case (TableCell leftTyped, TableCell rightTyped):
                    return new DiffCell(leftTyped, rightTyped, CellOperation.Match, effectiveColSpan);

                case (null or TableBlankCell, TableCell rightTyped):
                {
                    var cell = rightTyped;
                    // A right-only cell in an inserted row is always RowInsert. Otherwise a span
                    // above one reads as a split: with ColSpan 2 the result is HSplit, and with
                    // ColSpan 1 it is CellInsert.
                    var operation = (result.InsertedRowIndices.Contains(row), cell.ColSpan) switch
                    {
                        (true, _) => CellOperation.RowInsert,
                        (false, > 1) => CellOperation.HSplit,
                        _ => CellOperation.CellInsert
                    };
                    return new DiffCell(null, cell, operation, effectiveColSpan);
                }
                case (TableCell leftTyped, null or TableBlankCell):
                {
                    var cell = leftTyped;
                    // This mirrors the right-only case. A row in DeletedRowIndices gives
                    // RowDelete, a ColSpan above one gives HMerge, and anything else gives
                    // CellDelete.
                    var operation = (result.DeletedRowIndices.Contains(row), cell.ColSpan) switch
                    {
                        (true, _) => CellOperation.RowDelete,
                        (false, > 1) => CellOperation.HMerge,
                        _ => CellOperation.CellDelete
                    };

                    return new DiffCell(cell, null, operation, effectiveColSpan);
                }
                // A dummy entry on the left opposite a real right cell counts as a split whatever
                // the right cell's span is.
                case (TableDummyCell, TableCell rightTyped):
                {
                    var cell = rightTyped;
                    return new DiffCell(null, cell, CellOperation.HSplit, effectiveColSpan);
                }
                case (TableCell leftTyped, TableDummyCell):
                {
                    var cell = leftTyped;
                    return new DiffCell(cell, null, CellOperation.HMerge, effectiveColSpan);
                }
                // Pairs that hold no real cell on either side produce nothing.
                case (null or TableDummyCell or TableBlankCell, null or TableDummyCell or TableBlankCell):
                    return null;
                default:
                    // Any pairing not listed above is treated as an alignment error and stops the
                    // whole build.
                    throw new InvalidCaseException($"unexpected table cell alignment: ({row}, {col})");
            }
        }
    }
}
