/*
 * Wraps one w:tr element together with its row index and the ICells taken from it, exposing them
 * as an IDimension that enumerates and counts the cells. EnsureDimension pads a row with
 * BlankCell.Instance so that rows can be brought to a common width.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Schema;
using Lornetec.TableDiff.Interfaces;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables;

internal class Row : IDimension
{
    private readonly int index;
    private readonly IReadOnlyList<ICell> cells;
    private readonly IReadOnlyXElement row;

    public int Index => index;

    public IReadOnlyList<ICell> Cells => cells;

    IEnumerator<ICell> IEnumerable<ICell>.GetEnumerator() => GetEnumerator();

    private IEnumerator<ICell> GetEnumerator() => Cells.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public IReadOnlyXElement XElement => row;

    private Row(
        IReadOnlyXElement row,
        int index,
        IEnumerable<ICell> cells
    )
    {
        this.row = row;
        this.index = index;
        this.cells = cells.ToReadOnlyCollection();
    }

    public static Row From(IReadOnlyXElement row, int rowIndex, IEnumerable<ICell> cells)
    {
        Assert.That(row.Name == XNames.W.tr, "row.Name == W.tr");

        return new Row(row, rowIndex, cells);
    }

    public static Row EnsureDimension(Row row, int cellCount)
    {
        // cellCount may not be less than the current cell count, so rows are padded but never
        // truncated. Example: a row with 3 cells and cellCount 5 gets two blank cells appended in
        // a new Row with the same element and index. With cellCount 3, the same instance is
        // returned.
        Assert.That(cellCount >= row.Cells.Count, "cellCount >= row.Cells.Count");

        if (row.Cells.Count == cellCount)
        {
            return row;
        }

        var cells = row.Cells.ToList();

        while (cells.Count < cellCount)
        {
            cells.Add(BlankCell.Instance);
        }

        return new Row(row.XElement, row.Index, cells);
    }

    public int Count => Cells.Count;
}
