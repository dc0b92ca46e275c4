/*
 * Brings rows to a common width by handing each to Row.EnsureDimension with the largest cell count
 * among them.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Tables;

/// <summary>
/// The rows of a table
/// </summary>
internal static class TableRows
{
    public static List<Row> Normalize(IEnumerable<Row> rows)
    {
        var theRows = rows.ToList();
        // Max throws on an empty sequence, so at least one row is required.
        var maxCellCount = theRows.Max(row => row.Cells.Count);

        return theRows.Select(row => Row.EnsureDimension(row, maxCellCount)).ToList();
    }
}
