/*
 * Diffs two tables in two passes. First it matches rows by their concatenated cell text. Then it
 * matches columns built only from rows present on both sides, so the column pass depends on the
 * row result. Unmatched left items count as deletions and unmatched right items as insertions. One
 * index walk per dimension turns these into a shared revision grid, and both sides' cell grids are
 * filled from the maps that walk produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.TableDiff.Interfaces;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.TableDiff;

public static class TableComparer
{
    public static DiffTableResult CompareTables(ITable leftTable,
        ITable rightTable,
        char endOfCellMarker = '⌑')
    {
        // Each row becomes a single string of its real cell contents, which is the unit the row
        // matching compares.
        var leftRowContents = leftTable.Rows.Select(GetNonBlankContent).ToArray();
        var rightRowContents = rightTable.Rows.Select(GetNonBlankContent).ToArray();
        char[] cellSeparators = [endOfCellMarker];

        // Rows are paired by text similarity. Only index pairs that appear in the returned edges
        // count as matched; every other row becomes a deletion or an insertion.
        var initialRowMatches = StringDiffMatching.FindMaximalNonCrossingMatchingWithLowIndexBias(
            leftRowContents,
            rightRowContents,
            cellSeparators,
            minWeightThreshold: 10
        );

        var rowMatches = StringDiffMatching.AddZeroCostEdgesBetweenMatches(initialRowMatches,
            leftRowContents,
            rightRowContents);

        var (deletedRows, insertedRows) = FindDeletedAndInsertedIndexes(rowMatches,
            leftRowContents.Length,
            rightRowContents.Length);

        // Deleted rows are removed from the left and inserted rows from the right before
        // transposing. Every column string therefore covers only rows that were matched on both
        // sides.
        var leftCols = PickNonBlankCells(leftTable.Rows, deletedRows).Select(GetNonBlankContent).ToArray();
        var rightCols = PickNonBlankCells(rightTable.Rows, insertedRows).Select(GetNonBlankContent).ToArray();

        var initialColMatches = StringDiffMatching.FindMaximalNonCrossingMatchingWithLowIndexBias(
            leftCols,
            rightCols,
            cellSeparators,
            minWeightThreshold: 10
        );

        var colMatches = StringDiffMatching.AddZeroCostEdgesBetweenMatches(initialColMatches,
            leftCols,
            rightCols);

        var (deletedCols, insertedCols) = FindDeletedAndInsertedIndexes(colMatches,
            leftCols.Length,
            rightCols.Length);

        var (leftIndexToRevision, rightIndexToRevision) =
            CalculateLeftAndRightIndexToRevisionIndexMaps(leftTable.RowCount, rightTable.RowCount,
                deletedRows, insertedRows);

        var (leftColIndexToRevision, rightColIndexToRevision) =
            CalculateLeftAndRightIndexToRevisionIndexMaps(leftTable.ColCount, rightTable.ColCount,
                deletedCols, insertedCols);

        // The revision grid holds every kept item once, plus each deletion and each insertion. For
        // example, 5 left rows with 1 deleted and 5 right rows with 1 inserted give 5 + 1 = 6
        // revision rows on both checks.
        int revisionRowCount = leftTable.RowCount + insertedRows.Count;
        int revisionColCount = leftTable.ColCount + insertedCols.Count;
        Assert.That(revisionRowCount == rightTable.RowCount + deletedRows.Count, "revisionRowCount == rightTable.RowCount + deletedRows.Count");
        Assert.That(revisionColCount == rightTable.ColCount + deletedCols.Count, "revisionColCount == rightTable.ColCount + deletedCols.Count");

        var revisionToLeftRowMap = InvertToDictionary(leftIndexToRevision);
        var revisionToRightRowMap = InvertToDictionary(rightIndexToRevision);
        var revisionToLeftColMap = InvertToDictionary(leftColIndexToRevision);
        var revisionToRightColMap = InvertToDictionary(rightColIndexToRevision);

        var leftCells = CreateCellArray(leftTable, revisionRowCount, revisionColCount, revisionToLeftRowMap, revisionToLeftColMap);
        var rightCells = CreateCellArray(rightTable, revisionRowCount, revisionColCount, revisionToRightRowMap, revisionToRightColMap);

        // Deleted indices are converted through the left map and inserted ones through the right
        // map, so they are reported in revision coordinates.
        return new DiffTableResult(leftCells,
            rightCells,
            deletedRows.Select(i => leftIndexToRevision[i]).ToHashSet(),
            insertedRows.Select(i => rightIndexToRevision[i]).ToHashSet(),
            deletedCols.Select(i => leftColIndexToRevision[i]).ToHashSet(),
            insertedCols.Select(i => rightColIndexToRevision[i]).ToHashSet(),
            revisionToLeftRowMap,
            revisionToRightRowMap,
            revisionToLeftColMap,
            revisionToRightColMap);
    }

    private static ICell?[,] CreateCellArray(ITable table,
        int rowCount,
        int colCount,
        IDictionary<int, int> revisionToOriginalRowMap,
        IDictionary<int, int> revisionToOriginalColMap)
    {
        // Rows are materialised as lists so cells can be read by column position. The code assumes
        // each row yields an entry for every mapped column index.
        var origins = table.Rows.Select(row => row.ToList()).ToList();

        var cells = new ICell?[rowCount, colCount];
        for (var i = 0; i < rowCount; i++)
        {
            for (var j = 0; j < colCount; j++)
            {
                var (matchRowIndex, matchColIndex) = (revisionToOriginalRowMap.TryGetValue(i, out var r),
                    revisionToOriginalColMap.TryGetValue(j, out var y));
                // A slot is filled only when both its revision row and its revision column exist
                // on this side. Slots belonging to the other side's insertions or deletions stay
                // null.
                if (matchRowIndex && matchColIndex)
                    cells[i, j] = origins[r][y];
            }
        }

        return cells;
    }

    private static (Dictionary<int, int> LeftIndexToRevision, Dictionary<int, int> RightIndexToRevision)
        CalculateLeftAndRightIndexToRevisionIndexMaps(int leftDimCount, int rightDimCount,
            ICollection<int> deletedDims, ICollection<int> insertedDims)
    {
        var revisionDimsCount = leftDimCount + insertedDims.Count;

        Assert.That(revisionDimsCount == rightDimCount + deletedDims.Count, "n == rightDimCount + deletedDims.Count");
        var leftIndexToRevision = new Dictionary<int, int>();
        var rightIndexToRevision = new Dictionary<int, int>();
        var leftIndex = 0;
        var rightIndex = 0;
        foreach (int r in Enumerable.Range(0, revisionDimsCount))
        {
            // Deletions are emitted before insertions at the same point. A kept position pairs the
            // next unconsumed left and right indices, so kept items are aligned purely by order.
            // Example: 3 left rows with row 1 deleted and 3 right rows with row 2 inserted map
            // left 0, 1, 2 to revision 0, 1, 2 and right 0, 1, 2 to revision 0, 2, 3.
            if (deletedDims.Contains(leftIndex))
            {
                leftIndexToRevision[leftIndex] = r;
                leftIndex += 1;
            }
            else if (insertedDims.Contains(rightIndex))
            {
                rightIndexToRevision[rightIndex] = r;
                rightIndex += 1;
            }
            else // == Neither is set:
            {
                leftIndexToRevision[leftIndex] = r;
                rightIndexToRevision[rightIndex] = r;
                leftIndex += 1;
                rightIndex += 1;
            }
        }

        // Both cursors must end exactly at their counts. If they do not, the deleted or inserted
        // sets did not fit the given dimension sizes.
        Assert.That(leftIndex == leftDimCount, "leftIndex == leftDimCount");
        Assert.That(rightIndex == rightDimCount, "rightIndex == rightDimCount");
        return (leftIndexToRevision, rightIndexToRevision);
    }

    /// <summary>
    /// Each revision index is assigned to at most one index per side. The values are therefore
    /// unique, and the inversion never produces duplicate keys.
    /// </summary>
    static Dictionary<int, int> InvertToDictionary(IDictionary<int, int> map) =>
        map.ToDictionary(kv => kv.Value, kv => kv.Key);

    private static (HashSet<int> LeftIndexes, HashSet<int> RightIndexes) FindDeletedAndInsertedIndexes(
        IEnumerable<MatchingEdge> matches,
        int leftCount,
        int rightCount)
    {
        // Start from every index and strike out each one touched by an edge. What remains on the
        // left is deleted and what remains on the right is inserted. With no edges at all,
        // everything counts as changed.
        var leftIndexes = Enumerable.Range(0, leftCount).ToHashSet();
        var rightIndexes = Enumerable.Range(0, rightCount).ToHashSet();

        foreach (var e in matches)
        {
            leftIndexes.Remove(e.LeftIndex);
            rightIndexes.Remove(e.RightIndex);
        }

        return (LeftIndexes: leftIndexes, RightIndexes: rightIndexes);
    }

    /// <summary>
    /// Dummy and blank cells are skipped, so only real content contributes to the text being
    /// matched.
    /// </summary>
    static string GetNonBlankContent(IEnumerable<ICell> row) =>
        row.Where(cell => cell is not IDummyCell && cell is not IBlankCell).Select(cell => cell.Content).StringConcat();

    /// <summary>
    /// Drops the rows whose Index is in the given set, then transposes the remaining rows into
    /// columns of cells. The right-hand call passes its inserted rows here.
    /// </summary>
    static IEnumerable<List<ICell>> PickNonBlankCells(IEnumerable<IDimension> rows, ICollection<int> deletedRows) =>

        rows.Where(row => !deletedRows.Contains(row.Index)).Transpose();
}
