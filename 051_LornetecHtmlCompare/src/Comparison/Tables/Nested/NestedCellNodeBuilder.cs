using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.Comparison.Tables.Nested;

/// <summary>
/// Collects every cell in a table's full subtree (including nested descendant tables)
/// along with structural positioning metadata.
/// </summary>
internal static class NestedCellNodeBuilder
{
    /// <summary>
    /// Collects every cell in <paramref name="root"/>'s full subtree (including nested
    /// descendant tables) and produces a flat list of nodes with structural positioning.
    /// </summary>
    public static IEnumerable<NestedCellNode> Build(HtmlTable root)
    {
        // Since this is an iterator, this runs on first enumeration rather than on the call. Every
        // table reached needs an id.
        var tableId = NestedTableAnnotations.GetTableId(root).AssertHasValue();
        var rowIndex = 0;

        foreach (var row in root.Rows)
        {
            var colIndex = 0;

            foreach (var cell in row.Cells)
            {
                var signature = TableSignatureBuilder.GetSignature(cell);

                // Blank cells yield no node but still advance colIndex, and their nested tables
                // are still collected.
                if (!string.IsNullOrWhiteSpace(signature))
                {
                    yield return new NestedCellNode(root, cell, rowIndex, colIndex, tableId, signature);
                }

                // Also collect cells from any tables nested inside this cell
                foreach (var nestedTable in cell.Descendants(t => t is not HtmlTable).OfType<HtmlTable>())
                {
                    // Only the outermost tables in the cell are found here. Deeper ones come
                    // through this recursion, so no cell is yielded twice.
                    foreach (var nestedCell in Build(nestedTable))
                    {
                        yield return nestedCell;
                    }
                }

                colIndex++;
            }

            rowIndex++;
        }
    }
}
