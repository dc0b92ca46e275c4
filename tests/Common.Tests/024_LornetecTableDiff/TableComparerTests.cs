using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lornetec.BipartiteMatching;
using Lornetec.TableDiff;
using Lornetec.TableDiff.Interfaces;
using Lornetec.Utilities.NetCore;
using Xunit;

namespace Lornetec.Common.Tests;

public class TableComparerTests
{
    static TableComparerTests()
    {
        // Row and column matching diffs the cell text through the CDiff native library.
        CompareNativeLibraries.Initialize(new NativeLibraryLoader());
    }

    /// <summary>
    /// Every cell spans one column, so a row's column count equals its cell count.
    /// </summary>
    private sealed class Cell : ICell
    {
        public Cell(int row, int col, string content) => (RowIndex, ColIndex, Content) = (row, col, content);
        public int RowIndex { get; }
        public int ColIndex { get; }
        public int ColSpan => 1;
        public string Content { get; }
    }

    /// <summary>
    /// Content is not empty: it repeats the right-hand text in the blank-cell test. Only the
    /// IBlankCell type keeps it out of row matching.
    /// </summary>
    private sealed class BlankCell : IBlankCell
    {
        public BlankCell(int row, int col) => (RowIndex, ColIndex) = (row, col);
        public int RowIndex { get; }
        public int ColIndex { get; }
        public int ColSpan => 1;
        public string Content => "Shipping terms and conditions apply";
    }

    private sealed class Row : IDimension
    {
        public Row(int index, IReadOnlyList<ICell> cells) => (Index, Cells) = (index, cells);
        public int Index { get; }
        public IReadOnlyList<ICell> Cells { get; }
        public IEnumerator<ICell> GetEnumerator() => Cells.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    private sealed class Table : ITable
    {
        /// <summary>
        /// Each argument is one row, indexed from zero in argument order. A null entry becomes a
        /// blank cell at that position.
        /// </summary>
        public Table(params string[][] rows)
        {
            Rows = rows.Select((cells, r) => (IDimension)new Row(r,
                cells.Select((text, c) => text == null ? (ICell)new BlankCell(r, c) : new Cell(r, c, text)).ToList())).ToList();
        }

        public int RowCount => Rows.Count;
        /// <summary>
        /// The column count is read from the first row, so tables need at least one row and rows of
        /// equal length.
        /// </summary>
        public int ColCount => Rows[0].Cells.Count;
        public IReadOnlyList<IDimension> Rows { get; }
    }

    [Fact]
    public void CompareTables_InsertedRowGetsItsOwnRevisionSlot()
    {
        var left = new Table(
            new[] { "Fruit name", "Colour of skin" },
            new[] { "Banana from Ecuador", "Yellow and spotted" },
            new[] { "Cherry from Kent", "Deep red and shiny" });
        var right = new Table(
            new[] { "Fruit name", "Colour of skin" },
            new[] { "Blueberry from Maine", "Dusty blue" },
            new[] { "Banana from Ecuador", "Yellow and spotted" },
            new[] { "Cherry from Kent", "Deep red and shiny" });

        var result = TableComparer.CompareTables(left, right);

        // The three left rows plus one inserted row give four revision rows.
        Assert.Equal(4, result.RowCount);
        Assert.Equal(2, result.ColCount);
        Assert.Equal(new[] { 1 }, result.InsertedRowIndices);
        Assert.Empty(result.DeletedRowIndices);
        Assert.Empty(result.InsertedColIndices);
        Assert.Empty(result.DeletedColIndices);
        // The inserted row has no left counterpart; the rows after it shift by one on the right only.
        Assert.Null(result.LeftCells[1, 0]);
        Assert.Equal("Blueberry from Maine", result.RightCells[1, 0].Content);
        Assert.Equal("Banana from Ecuador", result.LeftCells[2, 0].Content);
        Assert.Equal("Banana from Ecuador", result.RightCells[2, 0].Content);
        // Revision row 2 (Banana) is left row 1 but right row 2, because the insertion sits before
        // it on the right only.
        Assert.Equal(1, result.RevisionToLeftRowMap[2]);
        Assert.Equal(2, result.RevisionToRightRowMap[2]);
    }

    [Fact]
    public void CompareTables_DeletedColumnIsFoundFromMatchedRowsOnly()
    {
        var left = new Table(
            new[] { "Product code", "Unit price in euros", "Warehouse location" },
            new[] { "AX-100 gearbox", "1,250.00 per unit", "Rotterdam north" },
            new[] { "BZ-200 flywheel", "980.00 per unit", "Hamburg harbour" });
        var right = new Table(
            new[] { "Product code", "Warehouse location" },
            new[] { "AX-100 gearbox", "Rotterdam north" },
            new[] { "BZ-200 flywheel", "Hamburg harbour" });

        var result = TableComparer.CompareTables(left, right);

        // The two kept columns plus the deleted one give three. The deleted column keeps its left
        // position at index 1.
        Assert.Equal(3, result.ColCount);
        Assert.Equal(new[] { 1 }, result.DeletedColIndices);
        Assert.Empty(result.InsertedColIndices);
        Assert.Empty(result.DeletedRowIndices);
        Assert.Null(result.RightCells[0, 1]);
        Assert.Equal("Warehouse location", result.RightCells[0, 2].Content);
        // Revision column 2 is right column 1, since one column was deleted before it.
        Assert.Equal(1, result.RevisionToRightColMap[2]);
    }

    [Fact]
    public void CompareTables_BlankCellTextIsIgnoredWhenMatchingRows()
    {
        // Counting the blank cell's text, left row 0 would share the most with the right row; blank
        // cells are skipped, so left row 1 matches it and row 0 is the deleted one.
        var left = new Table(
            new[] { "Delivery schedule", null },
            new[] { "Shipping terms", "Net thirty days" });
        var right = new Table(
            new[] { "Shipping terms and conditions apply", "Net thirty days" });

        var result = TableComparer.CompareTables(left, right);

        Assert.Equal(new[] { 0 }, result.DeletedRowIndices);
        Assert.Empty(result.InsertedRowIndices);
        // Two left rows and one right row give two revision rows. Revision row 1 pairs left row 1
        // with right row 0.
        Assert.Equal(1, result.RevisionToLeftRowMap[1]);
        Assert.Equal(0, result.RevisionToRightRowMap[1]);
    }
}
