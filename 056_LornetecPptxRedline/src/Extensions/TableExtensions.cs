using Aspose.Slides;
using Lornetec.Pptx.Redline.Comparison;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Pptx.Redline.Extensions;

internal static class TableExtensions
{
    public static void UnmergeAllCells(this ITable table)
    {
        foreach (var cell in table.Rows.SelectMany(r => r.AsICellCollection))
        {
            // Split cells as much as possible to maximise row/column compatability
            if (cell.RowSpan > 1)
            {
                cell.SplitByRowSpan(1);
            }

            if (cell.ColSpan > 1)
            {
                cell.SplitByColSpan(1);
            }
        }
    }

    public static void MergeCells(this ITable table,
        MergedCellGroup group, bool allowSplitting = false)
    {
        // References are expected ordered with the top-left cell first.
        var refs = group.GetReferences().ToList();

        // Group refs by row to merge one row at a time,
        // columns are merged as part of merging rows
        var refsByRow = refs.GroupBy(r => r.Row).ToList();

        foreach (var row in refsByRow)
        {
            // Each row's cells merge into the row's first cell, so after this loop every row is
            // one horizontal span.
            var leadCell = table.GetCell(row.First());

            foreach (var cellRef in row.Skip(1))
            {
                table.MergeCells(leadCell, table.GetCell(cellRef), allowSplitting);
            }
        }

        // Rows were merged, now merge the column's leading cell in each row
        // to combine them all into a single rectangular group
        var firstRef = refs.First(); // First is top-left after normalisation
        var firstCell = table.GetCell(firstRef);

        // Merging the leading cell of each following row stacks the row spans into one rectangle;
        // e.g. three rows need two merges.
        for (var i = 1; i < refsByRow.Count; i++)
        {
            table.MergeCells(firstCell,
                table[firstRef.Col, firstRef.Row + i], allowSplitting);
        }
    }

    public static IEnumerable<MergedCellGroup> GetMergedCellGroups(this ITable table)
    {
        var processed = new HashSet<CellRef>();

        foreach (var (cellRef, cell) in table.EnumerateCells())
        {
            // Cells already covered by an earlier group are skipped so each merged block is
            // reported once, from its top-left cell.
            if (!cell.IsMergedCell || processed.Contains(cellRef))
            {
                continue;
            }

            // A cell at row 1, col 2 spanning 2 rows and 3 columns gives bottom-right row 2, col
            // 4.
            var bottomRight = new CellRef(
                cellRef.Row + cell.RowSpan - 1,
                cellRef.Col + cell.ColSpan - 1);

            var group = new MergedCellGroup(cellRef, bottomRight);
            processed.AddRange(group.GetReferences());
            yield return group;
        }
    }

    /// <summary>
    /// The table indexer takes column first, then row.
    /// </summary>
    private static ICell GetCell(this ITable table, CellRef cellRef)
        => table[cellRef.Col, cellRef.Row];

    private static IEnumerable<(CellRef, ICell)> EnumerateCells(this ITable table)
        => Enumerable.Range(0, table.Rows.Count)
            .Product(Enumerable.Range(0, table.Columns.Count))
            .Select(p => new CellRef(p.Item1, p.Item2))
            .Select(r => (r, table[r.Col, r.Row]));
}
