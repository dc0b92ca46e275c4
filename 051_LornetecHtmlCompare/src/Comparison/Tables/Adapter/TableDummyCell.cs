/*
 * Stands in for each extra column that a spanning TableCell covers. It keeps a link to that origin
 * cell, takes its row from the origin, gets its own column index, and has empty content and span
 * 1.
 */
using Lornetec.TableDiff.Interfaces;

namespace Lornetec.Html.Compare.Comparison.Tables.Adapter;

internal class TableDummyCell : ICompareTableCell, IDummyCell
{
    public TableCell Origin => origin;
    private readonly TableCell origin;

    public static TableDummyCell From(TableCell origin, int colIndex) => 
        new(origin, colIndex);
    
    private TableDummyCell(TableCell origin, int colIndex)
    {
        this.origin = origin;
        this.rowIndex = origin.RowIndex;
        this.colIndex = colIndex;
    }

    private readonly int rowIndex;
    private readonly int colIndex;
    
    public int RowIndex => rowIndex;
    public int ColIndex => colIndex;
    public int ColSpan => 1;
    public string Content => string.Empty;
    ICell IDummyCell.Origin => Origin;
}
