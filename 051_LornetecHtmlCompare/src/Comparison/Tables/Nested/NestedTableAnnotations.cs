/*
 * Tags every table in a tree with a numeric data-dr-table-id attribute, reads the attribute back,
 * and removes it again.
 */
using System.Globalization;
using HtmlAgilityPack;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Comparison.Tables.Nested;

internal static class NestedTableAnnotations
{
    public static int? GetTableId(this NestedTableNode node)
    {
        return GetTableId(node.Table);
    }

    /// <summary>
    /// Numbers tables in DescendantsAndSelf order and returns the next unused id. A root with two
    /// nested tables and id 0 gets ids 0, 1 and 2, and the method returns 3.
    /// </summary>
    public static int AddTableIds(HtmlTable root, int id = 0)
    {
        foreach (var table in root.DescendantsAndSelf().OfType<HtmlTable>())
        {
            table.Attributes["data-dr-table-id"] = id.ToString(CultureInfo.InvariantCulture);
            id++;
        }

        return id;
    }

    public static int? GetTableId(HtmlTable table)
    {
        // A missing or non-numeric attribute yields null.
        return !int.TryParse(table.Attributes["data-dr-table-id"], out var result) ? null : result;
    }

    public static void StripTableMarkers(HtmlTable root)
    {
        foreach (var table in root.DescendantsAndSelf().OfType<HtmlTable>())
        {
            table.Attributes.Remove("data-dr-table-id");
        }
    }
}
