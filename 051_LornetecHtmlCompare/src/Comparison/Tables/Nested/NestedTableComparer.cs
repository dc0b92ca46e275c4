/*
 * Merges two nested table trees into one annotated copy of the right tree. Both sides are cloned
 * and given table ids that are unique across the two trees. Tables and cells are aligned, and
 * AlignmentOrchestrator decides which tables and cells are matched, inserted or deleted. Matched
 * tables go through TableComparer, and matched cells go through a comparer that ignores tables.
 * Inserted items are marked in place, while deleted items from the left are placed into the right
 * result by DeletionInserter. The id markers are stripped at the end.
 */
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Extensions;
using HtmlAgilityPack;

namespace Lornetec.Html.Compare.Comparison.Tables.Nested;

internal sealed class NestedTableComparer
{
    private readonly TableComparer _tableComparer;

    private readonly HtmlComparerCore _cellComparer;

    public NestedTableComparer(HtmlComparerCore htmlComparer, HtmlCompareOptions? options)
    {
        // A null options value falls back to defaults. The cell comparer gets a copy with
        // IgnoreTables set, while TableComparer receives the caller's options unchanged.
        var tableIgnoringOptions = (options ?? new HtmlCompareOptions()) with { IgnoreTables = true };
        var cellComparer = htmlComparer.CreateWithOptions(tableIgnoringOptions);
        _tableComparer = new TableComparer(cellComparer, options);
        _cellComparer = cellComparer;
    }

    public HtmlTable Compare(HtmlTable left, HtmlTable right)
    {
        // Name the left tables (0, 1, 2, ...) and continue numbering them from that point on the right tables
        // Once they are done we can work out which tables have been inserted or deleted
        var leftResult = (HtmlTable)left.Clone();
        // Right ids continue after the left ones. If the left tree has 3 tables (0 to 2), the
        // right tables start at 3, so an id alone tells which side a table came from.
        var afterLeft = NestedTableAnnotations.AddTableIds(leftResult);
        var rightResult = (HtmlTable)right.Clone();
        NestedTableAnnotations.AddTableIds(rightResult, afterLeft);

        var alignment = NestedTableAligner.Align(leftResult, rightResult);
        var cellAlignment = NestedCellAligner.Align(leftResult, rightResult);

        var orchestrated = AlignmentOrchestrator.Orchestrate(alignment, cellAlignment);

        // The ids come from the clones before any replacement. ToDictionary relies on each table
        // having a distinct id, which AddTableIds has just ensured.
        var leftTablesById = leftResult.DescendantsAndSelf()
            .OfType<HtmlTable>()
            .ToDictionary(t => NestedTableAnnotations.GetTableId(t).AssertHasValue());
        var rightTablesById = rightResult.DescendantsAndSelf()
            .OfType<HtmlTable>()
            .ToDictionary(t => NestedTableAnnotations.GetTableId(t).AssertHasValue());

        // Compare matched tables and replace with merged tables
        foreach (var pair in orchestrated.TablePairs.Where(p => p.Left.HasValue && p.Right.HasValue))
        {
            var leftTable = alignment.LeftNodes[pair.Left!.Value].Table;
            var rightTable = alignment.RightNodes[pair.Right!.Value].Table;
            var comparedTable = (HtmlTable)_tableComparer.Compare(leftTable, rightTable);
            // Passed by ref because a matched table with no parent is the root itself, and then
            // the result root must become the compared table.
            ReplaceTable(rightTable, comparedTable, ref rightResult);
        }

        // Handle inserted tables i.e. wrap in ins annotations
        foreach (var insertedTableId in orchestrated.InsertedTableIds)
        {
            // Ids that name no right-side table are skipped.
            if (!rightTablesById.TryGetValue(insertedTableId, out var rightTable))
            {
                continue;
            }
            var markedInserted = rightTable.AsInserted();
            ReplaceTable(rightTable, markedInserted, ref rightResult);
        }

        // Handle deleted tables i.e. wrap in del annotations
        foreach (var deletedTableId in orchestrated.DeletedTableIds)
        {
            if (!leftTablesById.TryGetValue(deletedTableId, out var leftTable))
            {
                continue;
            }
            var markedDeleted = leftTable.AsDeleted();
            // Deleted tables come from the left clone and are placed into the right result.
            DeletionInserter.InsertDeletedTable(rightResult, markedDeleted);
        }
        
        // Compare cell pairs
        foreach (var pair in orchestrated.CellMatches)
        {
            var leftCell = cellAlignment.LeftNodes[pair.Left].Cell;
            var rightCell = cellAlignment.RightNodes[pair.Right].Cell;

            var comparedCell = _cellComparer.Compare(leftCell, rightCell);
            rightCell.ReplaceWith(comparedCell);
        }

        // Groups the right-side nodes of matched cells by table id, giving candidate anchors for
        // deleted cells.
        var insertedCellByTableId = orchestrated.CellMatches
            .Select(m => cellAlignment.RightNodes[m.Right])
            .GroupBy(n => n.TableId)
            .ToDictionary(g => g.Key, g => g.ToList());

        // Handle deleted cells
        foreach (var deletedCell in orchestrated.DeletedCells)
        {
            if (!rightTablesById.TryGetValue(deletedCell.TableId, out var rightTable))
            {
                continue;
            }

            (int Row, int Col)? anchor = insertedCellByTableId.TryGetValue(deletedCell.TableId, out var cells)
                ? DeletionInserter.FindBestCellAnchor(cells, deletedCell.RowIndex, deletedCell.ColIndex)
                : null;

            var markedDeleted = deletedCell.Cell.AsDeleted();
            if (anchor != null)
            {
                DeletionInserter.InsertDeletedCell(rightTable, markedDeleted, anchor.Value.Row, anchor.Value.Col);
            }
            else
            {
                DeletionInserter.InsertDeletedCell(rightTable, markedDeleted, deletedCell.RowIndex, deletedCell.ColIndex);
            }
        }


        // Handle inserted cells
        foreach (var insertedCell in orchestrated.InsertedCells)
        {
            // The cell is replaced in place by its marked copy.
            var markedInserted = insertedCell.Cell.AsInserted();
            insertedCell.Cell.ReplaceWith(markedInserted);
        }

        // Removes the id markers from every table under the returned root, including deleted
        // tables that were inserted from the left.
        NestedTableAnnotations.StripTableMarkers(rightResult);
        return rightResult;
    }

    /// <summary>
    /// Swaps in the replacement when the original has a parent. A root table is instead swapped by
    /// reassigning the caller's root.
    /// </summary>
    private static void ReplaceTable(HtmlTable original, HtmlTable replacement, ref HtmlTable root)
    {
        if (original.Parent != null)
        {
            original.ReplaceWith(replacement);
        }
        else
        {
            // Table is the root
            root = replacement;
        }
    }

}
