/*
 * Flattens a table tree into one record per table, holding its depth, its text signature, flags
 * for nested tables and loose text, and where it sits in its parent.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Comparison.Tables.Nested;

/// <summary>
/// Builds a flat list of <see cref="NestedTableNode"/> from an HTML table hierarchy.
/// </summary>
internal static class NestedTableNodeBuilder
{
    /// <summary>
    /// Builds <see cref="NestedTableNode"/> instances for the root table and all
    /// tables nested within it (recursively via <see cref="HtmlContainer.DescendantsAndSelf"/>).
    /// Parent table and cell are resolved via the standard <see cref="HtmlElement.Ancestors{T}()"/>.
    /// </summary>
    public static List<NestedTableNode> Build(HtmlTable root)
    {
        var orderedTables = root.DescendantsAndSelf()
            .OfType<HtmlTable>()
            .ToList();

        var nodes = new List<NestedTableNode>(orderedTables.Count);

        foreach (var table in orderedTables)
        {
            // Depth and parents come from the whole ancestor chain, not just from within root, so
            // they can point to tables above root.
            var depth = table.Ancestors<HtmlTable>().Count();
            var parentTable = table.Ancestors<HtmlTable>().FirstOrDefault();
            // The parent cell is looked up separately from the parent table, and GetPosition only
            // finds a position when that cell is a direct cell of one of parentTable's rows.
            var parentCell = table.Ancestors<HtmlTableCell>().FirstOrDefault();
            var (parentRowIndex, parentColIndex) = GetPosition(parentTable, parentCell);

            nodes.Add(new NestedTableNode(
                Table: table,
                Depth: depth,
                Signature: TableSignatureBuilder.GetSignature(table),
                HasNestedTables: table.Descendants<HtmlTable>().Any(),
                HasNonTableContent: ContainsNonTableContent(table),
                ParentTable: parentTable,
                ParentCell: parentCell,
                ParentRowIndex: parentRowIndex,
                ParentColIndex: parentColIndex));
        }

        return nodes;
    }

    /// <summary>
    /// Positions are raw element indexes and are not adjusted for spans. A cell after one with
    /// colspan 3 gets column 1 here, where TableRow.From would give it 3. The result is nulls when
    /// either argument is null or the cell is not found.
    /// </summary>
    private static (int? RowIndex, int? ColIndex) GetPosition(HtmlTable? parent, HtmlTableCell? cell)
    {
        if (parent == null || cell == null)
            return (null, null);

        var rowIndex = 0;
        foreach (var row in parent.Rows)
        {
            var colIndex = 0;
            foreach (var c in row.Cells)
            {
                if (ReferenceEquals(c, cell))
                    return (rowIndex, colIndex);
                colIndex++;
            }
            rowIndex++;
        }

        return (null, null);
    }

    /// <summary>
    /// Only HtmlTextElement nodes reached through the non-table predicate count, and only if their
    /// value holds a non-whitespace character.
    /// </summary>
    private static bool ContainsNonTableContent(HtmlTable table) =>
        table
            .Descendants(e => e is not HtmlTable)
            .OfType<HtmlTextElement>()
            .Any(t => !string.IsNullOrWhiteSpace(t.Value));
}
