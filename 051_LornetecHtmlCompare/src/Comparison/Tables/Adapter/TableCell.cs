/*
 * Wraps one real HTML cell together with the row and column position that TableRow.From assigns.
 * Content is not stored: it is read from the element's inner text on each access.
 */
using Lornetec.Html.Model.Elements;
using Lornetec.TableDiff.Interfaces;

namespace Lornetec.Html.Compare.Comparison.Tables.Adapter;

public class TableCell : ICompareTableCell
{
    public HtmlTableCell Element => tableCellElement;

    private TableCell(HtmlTableCell tableCell, int rowIndex, int colIndex, int colSpan)
    {
        this.tableCellElement = tableCell;
        this.rowIndex = rowIndex;
        this.colIndex = colIndex;
        this.colSpan = colSpan;
    }

    private readonly HtmlTableCell tableCellElement;
    private readonly int rowIndex;
    private readonly int colIndex;
    private readonly int colSpan;

    /// <summary>
    /// ColSpan is copied from the element when the cell is created, and TableRow.From adds ColSpan
    /// - 1 dummy cells after this one.
    /// </summary>
    public static TableCell From(HtmlTableCell cellElement, int rowIndex, int colIndex) 
        => new(cellElement, rowIndex, colIndex, cellElement.ColSpan);

    public int RowIndex => rowIndex;
    public int ColIndex => colIndex;
    public int ColSpan => colSpan;
    public string Content => Element.GetInnerText();
}
