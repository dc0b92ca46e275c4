/*
 * Models a w:tbl as normalized rows of cells plus a column grid and a text band width. From builds
 * one Row per w:tr using CellUtils.GetRowCells and returns null when the table has no rows. The
 * constructor normalizes the rows through TableRows.Normalize and takes the column count from the
 * first row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Format;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.TableDiff.Interfaces;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables;

internal class Table :
    ITable
{
    private readonly IReadOnlyXElement table;
    private readonly int rowCount;
    private readonly int colCount;
    private readonly TableGrid tableGrid;
    private readonly int? textBandTwips;

    private readonly IReadOnlyList<IDimension> rows;

    public IReadOnlyXElement XElement => table;

    public int RowCount => rowCount;

    public int ColCount => colCount;

    public TableGrid TblGrid => tableGrid;

    public int? TextBandTwips => textBandTwips;

    public IReadOnlyList<IDimension> Rows => rows;

    private Table(
        IReadOnlyXElement table,
        IEnumerable<Row> rows,
        TableGrid tableGrid
    )
    {
        this.table = table;

        var normalizedRows = TableRows.Normalize(rows);

        this.rows = normalizedRows.Cast<IDimension>().ToList();

        rowCount = Rows.Count;
        // Indexing Rows[0] relies on From having rejected tables with no rows.
        colCount = (Rows[0] as Row).Count;

        // The grid is kept only when its number of widths equals the column count; for example, a
        // tblGrid of four widths for three columns leaves TblGrid null.
        this.tableGrid = tableGrid?.ColumnWidthsInTwips.Count == ColCount
            ? tableGrid
            : null;

        // TextBandTwips is null when the table has no textBandTwips attribute.
        textBandTwips = table.Attribute(DR.textBandTwips)?.ParseTwipsOrNull();
    }

    public static Table From(
        IReadOnlyXElement element,
        XElementCodec codec,
        IReadOnlyDocxPart part
    )
    {
        Assert.That(element.Name == XNames.W.tbl, "element.Name == W.tbl");

        var rows = element.Elements(XNames.W.tr)
            .Select((tr, index) =>
                Row.From(tr, index, CellUtils.GetRowCells(tr, index, codec, part))
            ).ToList();

        if (rows.Count == 0)
        {
            return null;
        }

        var grid = TableGrid.From(element.Element(XNames.W.tblGrid));

        return new Table(element, rows, grid);
    }
}
