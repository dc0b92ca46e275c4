/*
 * Turns an HTML row into a flat list of diff cells in which every column a cell spans gets its own
 * slot: each real cell is followed by dummy cells for its extra span. EnsureDimension later pads a
 * row with the shared blank cell so that rows line up to a common width, and the row enumerates
 * over those cells.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Model.Elements;
using Lornetec.TableDiff.Interfaces;

namespace Lornetec.Html.Compare.Comparison.Tables.Adapter;

internal class TableRow : IDimension
{
    public HtmlTableRow Element => tableRowElement;

    private TableRow(HtmlTableRow rowElement, int index, IEnumerable<ICompareTableCell> cells)
    {
        this.tableRowElement = rowElement;
        this.index = index;
        this.cells = cells.ToList();
    }

    private readonly HtmlTableRow tableRowElement;
    private readonly int index;
    private readonly IReadOnlyList<ICompareTableCell> cells;

    public static TableRow From(HtmlTableRow rowElement, int rowIndex)
    {
        var convertedCells = new List<ICompareTableCell>();
        var colIndex = 0;

        foreach (var cellElement in rowElement.Cells)
        {
            var cell = TableCell.From(cellElement, rowIndex, colIndex++);
            convertedCells.Add(cell);

            // For example, cells with colspan 2 and 1 get columns 0, 1 (a dummy) and 2. A span of
            // 0 or 1 adds no dummy.
            for (var i = 1; i < cell.ColSpan; i++)
            {
                var dummyCell = TableDummyCell.From(cell, colIndex++);
                convertedCells.Add(dummyCell);
            }
        }

        return new TableRow(rowElement, rowIndex, convertedCells);
    }

    public int Index => index;
    public IReadOnlyList<ICompareTableCell> Cells => cells;
    IReadOnlyList<ICell> IDimension.Cells => Cells;

    public static TableRow EnsureDimension(TableRow row, int cellCount)
    {
        // A row already at the target width is returned as is. Otherwise a new row is built from a
        // copy, leaving the original unchanged, and a row wider than cellCount keeps all its
        // cells.
        if (row.Cells.Count == cellCount)
            return row;

        var cells = row.Cells.ToList();
        while (cells.Count < cellCount)
            cells.Add(TableBlankCell.Instance);
        return new TableRow(row.Element, row.Index, cells);
    }

    public IEnumerator<ICell> GetEnumerator() => Cells.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
