using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The column grid of a table, derived from <c>w:tblGrid</c> / <c>w:gridSpan</c>
/// / <c>w:gridBefore</c> / <c>w:gridAfter</c>. Cell widths, cant borders, and
/// merged runs are all grid spans rather than per-cell widths.
/// </summary>
internal sealed class TableGridIndex
{
    /// <summary>
    /// Keyed weakly on the model, so an index lives only as long as its table and is built at most
    /// once per table.
    /// </summary>
    private static readonly ConditionalWeakTable<TableModel, TableGridIndex> Cache = new();

    /// <summary>
    /// Indexed as [row][cell index within the row]; each entry is that cell's vertical-merge
    /// origin, itself when it continues nothing.
    /// </summary>
    private readonly (int Row, int Cell)[][] _mergeOrigin;

    private TableGridIndex(int columnCount, IReadOnlyList<GridRow> rows, (int, int)[][] mergeOrigin)
    {
        ColumnCount = columnCount;
        Rows = rows;
        _mergeOrigin = mergeOrigin;
    }

    /// <summary>
    /// Columns in the grid, counting leading and trailing row offsets. At
    /// least the <see cref="TableGrid.ColumnCount"/>.
    /// </summary>
    public int ColumnCount { get; }

    public IReadOnlyList<GridRow> Rows { get; }

    /// <summary>
    /// Whether a cell is a vertical-merge continuation: a <c>vMerge</c>
    /// continuation whose start column a restart in an earlier row still covers.
    /// </summary>
    public bool IsMergedContinuation(int rowIndex, int cellIndex)
    {
        // A cell is its own origin unless a continuation folded it into an earlier restart.
        var (row, cell) = _mergeOrigin[rowIndex][cellIndex];
        return row != rowIndex || cell != cellIndex;
    }

    /// <summary>
    /// Whether the row's cell starting at <paramref name="startColumn"/> is a
    /// vertical-merge continuation. No cell starting there reads as false.
    /// </summary>
    public bool RowContinuesMergeAt(int rowIndex, int startColumn)
    {
        var cells = Rows[rowIndex].Cells;
        for (int ci = 0; ci < cells.Count; ci++)
        {
            // Matches on the start column only, so a cell that merely covers startColumn without
            // starting there is not found.
            if (cells[ci].Start == startColumn)
            {
                return IsMergedContinuation(rowIndex, ci);
            }
        }

        return false;
    }

    public static TableGridIndex For(TableModel table)
    {
        ArgumentNullException.ThrowIfNull(table);
        // The static lambda captures nothing, so the cache adds no allocation per lookup.
        return Cache.GetValue(table, static t => Build(t));
    }

    /// <summary>
    /// Cells sit on their grid span, not on their running width total: a merged
    /// continuation contributes no width of its own, so a ledger that sums cell
    /// widths drifts right under every merge and restates outer borders as
    /// cant lines. Widths themselves still come from the column model.
    /// </summary>
    public static TableGridIndex Build(TableModel table)
    {
        ArgumentNullException.ThrowIfNull(table);
        int columns = table.Grid.ColumnCount;
        var rows = new GridRow[table.Rows.Count];
        for (int rowIndex = 0; rowIndex < table.Rows.Count; rowIndex++)
        {
            var row = table.Rows[rowIndex];
            // Negative offsets are clamped to zero so the first cell never starts left of column
            // 0.
            int before = Math.Max(0, row.Properties.GridBefore);
            int after = Math.Max(0, row.Properties.GridAfter);
            int column = before;
            var cells = new GridCell[row.Cells.Count];
            for (int ci = 0; ci < row.Cells.Count; ci++)
            {
                var cell = row.Cells[ci];
                // A missing or zero span still occupies one column, so every cell advances the
                // walk.
                int span = Math.Max(1, cell.Properties.GridSpan);
                cells[ci] = new GridCell(ci, column, column + span, cell);
                column += span;
            }

            // A run of hMerge="continue" cells is one merged cell: its right edge
            // is the run's end.
            int restart = -1;
            for (int ci = 0; ci < cells.Length; ci++)
            {
                // A continue with no earlier cell in the row has nothing to extend and becomes its
                // own restart.
                if (cells[ci].Cell.Properties.HorizontalMerge == HorizontalMerge.Continue && restart >= 0)
                {
                    // The restart's End moves to the continuation's End, so across a run of three
                    // one-column cells at 0, 1 and 2 the first ends at 3.
                    cells[restart] = cells[restart] with { End = cells[ci].End };
                    cells[ci] = cells[ci] with { IsHorizontalMergeContinuation = true };
                    continue;
                }

                restart = ci;
            }
            // A row wider than tblGrid widens the index, e.g. a 3-column grid with gridBefore 1,
            // spans 2+1 and gridAfter 1 gives 5.
            columns = Math.Max(columns, column + after);
            rows[rowIndex] = new GridRow(before, after, cells);
        }

        return new TableGridIndex(columns, rows, BuildMergeOrigins(rows));
    }

    /// <summary>
    /// Each cell's vertical-merge origin: the restart a continuation folds into,
    /// or the cell itself when it continues nothing.
    /// </summary>
    private static (int Row, int Cell)[][] BuildMergeOrigins(GridRow[] rows)
    {
        var origins = new (int Row, int Cell)[rows.Length][];
        // Keyed by start column; a continuation joins a restart only when their start columns
        // match exactly.
        var open = new Dictionary<int, (int Row, int Cell)>();
        for (int ri = 0; ri < rows.Length; ri++)
        {
            var cells = rows[ri].Cells;
            origins[ri] = new (int, int)[cells.Count];
            for (int ci = 0; ci < cells.Count; ci++)
            {
                var cell = cells[ci];
                if (cell.Cell.Properties.VerticalMerge == VerticalMerge.Continue
                    && open.TryGetValue(cell.Start, out var parent))
                {
                    // A continuation leaves the open restart in place, so later continuations at
                    // the same start fold into the same origin.
                    origins[ri][ci] = parent;
                    continue;
                }

                origins[ri][ci] = (ri, ci);
                for (int column = cell.Start; column < cell.End; column++)
                {
                    // Any other cell over these columns closes the merges it covers, including a
                    // continuation with no open restart.
                    open.Remove(column);
                }

                if (cell.Cell.Properties.VerticalMerge == VerticalMerge.Restart)
                {
                    open[cell.Start] = (ri, ci);
                }
            }
        }

        return origins;
    }
}

/// <summary>One occupied run in a row's grid. Columns are zero-based.</summary>
internal readonly record struct GridCell(int CellIndex, int Start, int End, TableCell Cell)
{
    public int Span => End - Start;

    public bool IsHorizontalMergeContinuation { get; init; }
}

/// <summary>
/// One row's grid: its occupied runs and the column space its
/// <c>w:gridBefore</c> / <c>w:gridAfter</c> leave empty leading and trailing it.
/// </summary>
internal sealed record GridRow(int GridBefore, int GridAfter, IReadOnlyList<GridCell> Cells)
{
    /// <summary>
    /// First free column past the occupied runs.
    /// </summary>
    public int AfterStart => Cells.Count > 0 ? Cells[^1].End : GridBefore;
}
