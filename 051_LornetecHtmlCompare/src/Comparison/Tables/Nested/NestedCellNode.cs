using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Comparison.Tables.Nested;

/// <summary>
/// Tracks cell-level structure within a nested-table-aware comparison tree.
/// </summary>
/// <param name="Table">The containing table for the cell.</param>
/// <param name="Cell">The cell node being tracked.</param>
/// <param name="RowIndex">Row index of the cell.</param>
/// <param name="ColIndex">Column index of the cell within its row.</param>
/// <param name="TableId">Stable identifier for the owning table context.</param>
/// <param name="Signature">Content-based cell signature used for alignment.</param>
internal sealed record NestedCellNode(
    HtmlTable Table,
    HtmlTableCell Cell,
    int RowIndex,
    int ColIndex,
    int TableId,
    string Signature);
