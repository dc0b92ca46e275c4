using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Comparison.Tables.Nested;

/// <summary>
/// Represents a node in the nested table hierarchy tree.
/// </summary>
internal sealed record NestedTableNode(
    HtmlTable Table,
    int Depth,
    string Signature,
    bool HasNestedTables,
    bool HasNonTableContent,
    HtmlTable? ParentTable,
    HtmlTableCell? ParentCell,
    int? ParentRowIndex,
    int? ParentColIndex)
{
    /// <summary>
    /// A leaf has no table anywhere below it, though it may still hold text.
    /// </summary>
    public bool IsLeaf => !HasNestedTables;
}
