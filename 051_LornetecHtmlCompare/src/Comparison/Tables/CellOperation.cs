/*
 * Lists the cell and row operations a table comparison can report.
 */
namespace Lornetec.Html.Compare.Comparison.Tables;

public enum CellOperation
{
    Match,
    RowDelete,
    RowInsert,
    CellDelete,
    CellInsert,
    HSplit,
    HMerge
}
