/*
 * Holds the outcome of a table comparison. Both tables are laid out on one shared revision grid,
 * and the result carries the revision indices of deleted and inserted rows and columns. It also
 * carries maps from each revision index back to the original index on each side, so callers can
 * relate any grid position to either source table.
 */
using System.Collections.Generic;
using Lornetec.TableDiff.Interfaces;

namespace Lornetec.TableDiff;

public class DiffTableResult
{
    public int RowCount { get; }

    public int ColCount { get; }

    public CellArray<ICell> LeftCells { get; }

    public CellArray<ICell> RightCells { get; }

    public ISet<int> DeletedRowIndices { get; }

    public ISet<int> InsertedRowIndices { get; }

    public ISet<int> DeletedColIndices { get; }

    public ISet<int> InsertedColIndices { get; }

    /// <summary>
    /// Keys are revision row indices. A revision row that is absent from this map has no
    /// counterpart row in the left table.
    /// </summary>
    public IDictionary<int, int> RevisionToLeftRowMap { get; }

    public IDictionary<int, int> RevisionToRightRowMap { get; }

    public IDictionary<int, int> RevisionToLeftColMap { get; }

    public IDictionary<int, int> RevisionToRightColMap { get; }

    public DiffTableResult(ICell?[,] leftCells,
        ICell?[,] rightCells,
        ISet<int> deletedRowIndices,
        ISet<int> insertedRowIndices,
        ISet<int> deletedColIndices,
        ISet<int> insertedColIndices,
        IDictionary<int, int> revisionToLeftRowMap,
        IDictionary<int, int> revisionToRightRowMap,
        IDictionary<int, int> revisionToLeftColMap,
        IDictionary<int, int> revisionToRightColMap)
    {
        // Both sizes are read from the left grid only. The comparer builds both grids with the
        // same revision dimensions, so either grid would give the same sizes.
        RowCount = leftCells.GetLength(0);
        ColCount = leftCells.GetLength(1);

        LeftCells = new CellArray<ICell?>(leftCells);
        RightCells = new CellArray<ICell?>(rightCells);
        DeletedRowIndices = deletedRowIndices;
        InsertedRowIndices = insertedRowIndices;
        DeletedColIndices = deletedColIndices;
        InsertedColIndices = insertedColIndices;
        RevisionToLeftRowMap = revisionToLeftRowMap;
        RevisionToRightRowMap = revisionToRightRowMap;
        RevisionToLeftColMap = revisionToLeftColMap;
        RevisionToRightColMap = revisionToRightColMap;
    }
}
