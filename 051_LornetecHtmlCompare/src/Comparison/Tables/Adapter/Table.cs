/*
 * Adapts an HtmlTable into the ITable shape used by the table diff. From passes each HTML row with
 * its position as the row index, drops rows that come back null, and then pads every row with
 * blank cells to the widest row's cell count, so all rows share ColCount.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Model.Elements;
using Lornetec.TableDiff.Interfaces;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.Comparison.Tables.Adapter;

internal class Table : ITable
{
    public HtmlTable Element => tableElement;

    private Table(HtmlTable tableElement, IReadOnlyList<TableRow> rows, int colCount)
    {
        this.tableElement = tableElement;
        this.rows = rows;
        this.colCount = colCount;
    }

    private readonly HtmlTable tableElement;
    private readonly int colCount;
    private readonly IReadOnlyList<TableRow> rows;

    public static Table From(HtmlTable tableElement)
    {
        var rows = tableElement.Rows.Select(TableRow.From).WhereNotNull().ToList();

        // Widths include the dummy cells added for column spans, so a row with one cell of colspan
        // 3 counts as 3 wide.
        var maxCells = rows.Max(row => row.Cells.Count);

        for (var i = 0; i < rows.Count; i++)
            rows[i] = TableRow.EnsureDimension(rows[i], maxCells);

        return new Table(tableElement, rows, maxCells);
    }

    public int RowCount => Rows.Count;
    public int ColCount => colCount;
    public IReadOnlyList<TableRow> Rows => rows;
    IReadOnlyList<IDimension> ITable.Rows => Rows;
}
