/*
 * Carries out a split plan on the left tables' XML by cutting each listed table into consecutive
 * table elements. Each new piece is inserted right after the one it came from and carries the
 * planned id. Splits are applied in ascending order, and each one cuts the most recently created
 * piece.
 */
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables.Alignment;

internal static class LeftTableSplitter
{
    public static void ApplySplit(
        SplitPlan plan,
        IEnumerable<TaBodyTable> leftTables)
    {
        foreach (var leftTable in leftTables)
        {
            if (!plan.SplitsByTable.TryGetValue(leftTable.Id, out var splits))
                continue;

            // The offset arithmetic below relies on strictly increasing rows.
            AssertSplitsAreAscending(splits);

            var current = leftTable.Table;
            var rowOffset = 0;

            foreach (var split in splits)
            {
                current = SplitOneBefore(current, split.OriginalRow - rowOffset, split.NewId);
                // Split rows are original indices, but the current piece starts at original row
                // OriginalRow + 1; e.g. splits at 3 and 6 cut the table after local row 3, then
                // cut the piece holding rows 4 onward after its local row 2.
                rowOffset = split.OriginalRow + 1;
            }
        }
    }

    private static void AssertSplitsAreAscending(IEnumerable<TableSplit> splits)
    {
        var previous = -1;

        foreach (var split in splits)
        {
            Assert.That(split.OriginalRow > previous,
                "Left table splits must be ordered by original row.");

            previous = split.OriginalRow;
        }
    }

    private static XElement SplitOneBefore(XElement leftTable, int rowIndex, string newTableId)
    {
        var rows = leftTable.Elements(XNames.W.tr).ToList();

        var rowsToMove = rows
            .Skip(rowIndex + 1)
            .ToList();

        var newTable = CreateContinuationTable(leftTable, newTableId);

        // Rows are detached first so that the add moves these same nodes instead of copying nodes
        // that still have a parent.
        rowsToMove.Remove();
        newTable.Add(rowsToMove);

        leftTable.AddAfterSelf(newTable);

        return newTable;
    }

    private static XElement CreateContinuationTable(XElement parentTable, string uuid)
    {
        // Copies the attributes and every non-row child, such as table properties, so the piece
        // keeps the layout. LINQ to XML copies attributes that already have a parent, so the uuid
        // overwrite below leaves the source table unchanged.
        var table = new XElement(
            parentTable.Name,
            parentTable.Attributes(),
            parentTable
                .Elements()
                .Where(child => child.Name != XNames.W.tr)
                .Select(child => child.Clone()));

        table.Attribute(DR.uuid)!.Value = uuid;

        return table;
    }
}
