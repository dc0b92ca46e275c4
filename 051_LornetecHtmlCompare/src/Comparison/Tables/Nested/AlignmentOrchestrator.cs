using System.Collections.Generic;
using System.Linq;

using Lornetec.BipartiteMatching.Graph;
using Lornetec.Utilities.NetStandard.Algorithms;

namespace Lornetec.Html.Compare.Comparison.Tables.Nested;

/// <summary>
/// Handles orchestration of nested table and cell alignments.
/// </summary>
internal static class AlignmentOrchestrator
{
    /// <summary>
    /// Orchestrates table and cell alignments.
    /// </summary>
    /// <param name="tableAlignment">The table structure alignment.</param>
    /// <param name="cellAlignment">The cell content alignment.</param>
    /// <returns>Orchestrated alignment information.</returns>
    public static OrchestratedAlignment Orchestrate(
        NestedTableAlignment tableAlignment,
        NestedCellAlignment cellAlignment)
    {
        var tablePairs = tableAlignment.Pairs.ToList();
        var cellMatches = cellAlignment.Matches.ToList();

        // Identify table transitions
        var rejectedTablePairs = IdentifyLowCostMergedTablePairs(tableAlignment, cellAlignment);

        // Filter out rejected table pairs
        tablePairs = tablePairs.Where(p => !(p.Left.HasValue && p.Right.HasValue) || !rejectedTablePairs.Contains(GetTablePairIds(tableAlignment, p))).ToList();

        // Build a set of aligned table pairs for fast lookup
        var alignedPairs = new HashSet<(int LeftTableId, int RightTableId)>(
            tablePairs.Where(p => p.Left.HasValue && p.Right.HasValue)
                .Select(p => GetTablePairIds(tableAlignment, p)));

        // Discard cell matches within aligned table pairs
        cellMatches = cellMatches
            .Where(m => !IsCellInMatchInAlignedTables(cellAlignment, alignedPairs, m))
            .ToList();

        // Identify deleted and inserted tables and cells
        var (deletedTables, insertedTables, deletedCells, insertedCells) =
            IdentifyTransitions(cellAlignment, cellMatches, alignedPairs);

        return new OrchestratedAlignment(
            TablePairs: tablePairs,
            CellMatches: cellMatches,
            DeletedTableIds: deletedTables,
            InsertedTableIds: insertedTables,
            DeletedCells: deletedCells,
            InsertedCells: insertedCells);
    }

    /// <summary>
    /// Identifies aligned table pairs contradicted by a costly cell match between different tables.
    /// These represent table split/merge operations.
    /// </summary>
    /// <param name="tableAlignment">Table structure alignment.</param>
    /// <param name="cellAlignment">Cell content alignment.</param>
    /// <returns>Set of left-right table ID pairs to reject.</returns>
    private static HashSet<(int LeftTableId, int RightTableId)> IdentifyLowCostMergedTablePairs(
        NestedTableAlignment tableAlignment,
        NestedCellAlignment cellAlignment)
    {
        var results = new HashSet<(int LeftTableId, int RightTableId)>();

        // Build table pair counts
        var tablePairs = tableAlignment.Pairs
            .Where(p => p is { Left: not null, Right: not null })
            .Select(p => GetTablePairIds(tableAlignment, p))
            .ToList();

        // Pairs are grouped by table ID first, so a left or right table ID appearing in several
        // aligned pairs keeps its first pairing. Tables with no ID all map to 0 and can share a key.
        var leftTableCounts = tablePairs.GroupBy(p => p.LeftTableId).ToDictionary(g => g.Key, g => g.First().RightTableId);
        var rightTableCounts = tablePairs.GroupBy(p => p.RightTableId).ToDictionary(g => g.Key, g => g.First().LeftTableId);

        // Look for bad transitions that indicate merged tables
        foreach (var match in cellAlignment.Matches)
        {
            var leftCell = cellAlignment.LeftNodes[match.Left];
            var rightCell = cellAlignment.RightNodes[match.Right];

            // Only check cells matched across different tables
            if (leftCell.TableId == rightCell.TableId)
                continue;

            // Cross-table matches cheaper than 20 are ignored, so only matches costing 20 or more
            // can reject a pairing.
            if (match.Cost < 20)
                continue;

            // Check left side: maybe right table was merged into left
            if (leftTableCounts.TryGetValue(leftCell.TableId, out var rightTableId) &&
                rightTableId != rightCell.TableId)
            {
                // Example: left table 3 is paired with right table 5, and a cell of table 3
                // matches a cell of right table 7 at cost 25. The pair (3, 5) is rejected.
                results.Add((leftCell.TableId, rightTableId));
            }

            // Check right side: maybe left table was merged into right
            if (rightTableCounts.TryGetValue(rightCell.TableId, out var leftTableId) &&
                leftTableId != leftCell.TableId)
            {
                // Mirror case: the right cell's table is paired with a left table other than the
                // one this cell came from.
                results.Add((leftTableId, rightCell.TableId));
            }
        }

        return results;
    }

    /// <summary>
    /// Gets the left and right table IDs for an alignment pair.
    /// </summary>
    /// <param name="tableAlignment">The table alignment.</param>
    /// <param name="pair">The alignment pair.</param>
    /// <returns>A tuple of (left table ID, right table ID). Values are 0 if the node has no table ID.</returns>
    private static (int LeftTableId, int RightTableId) GetTablePairIds(
        NestedTableAlignment tableAlignment,
        AlignmentPair pair)
    {
        // Callers pass only pairs with both sides set; a null side throws here.
        var leftTableId = tableAlignment.LeftNodes[pair.Left!.Value].GetTableId() ?? 0;
        var rightTableId = tableAlignment.RightNodes[pair.Right!.Value].GetTableId() ?? 0;
        return (leftTableId, rightTableId);
    }

    /// <summary>
    /// Determines if a cell match is in an aligned table pair.
    /// </summary>
    /// <param name="cellAlignment">The cell alignment.</param>
    /// <param name="alignedPairs">Set of aligned table pairs.</param>
    /// <param name="match">The cell match to check.</param>
    /// <returns>True if the cell match is in an aligned table pair.</returns>
    private static bool IsCellInMatchInAlignedTables(
        NestedCellAlignment cellAlignment,
        HashSet<(int LeftTableId, int RightTableId)> alignedPairs,
        BipartiteEdge match)
    {
        // A match between two tables whose pairing was rejected is not dropped, because that pair
        // no longer appears in alignedPairs.
        var leftCell = cellAlignment.LeftNodes[match.Left];
        var rightCell = cellAlignment.RightNodes[match.Right];
        return alignedPairs.Contains((leftCell.TableId, rightCell.TableId));
    }

    /// <summary>
    /// Identifies table IDs that were fully deleted/inserted and cell nodes that were deleted/inserted within
    /// partially matched tables.
    /// </summary>
    /// <param name="cellAlignment">Cell content alignment.</param>
    /// <param name="cellMatches">Accepted cell bipartite matches.</param>
    /// <param name="alignedPairs">Set of aligned table pairs.</param>
    /// <returns>Tuple of (deleted tables, inserted tables, deleted cells, inserted cells).</returns>
    private static (
        HashSet<int> DeletedTables,
        HashSet<int> InsertedTables,
        List<NestedCellNode> DeletedCells,
        List<NestedCellNode> InsertedCells)
        IdentifyTransitions(
            NestedCellAlignment cellAlignment,
            IReadOnlyList<BipartiteEdge> cellMatches,
            HashSet<(int LeftTableId, int RightTableId)> alignedPairs)
    {
        var deletedTables = new HashSet<int>();
        var insertedTables = new HashSet<int>();
        var deletedCells = new List<NestedCellNode>();
        var insertedCells = new List<NestedCellNode>();

        // Membership tests below use NestedCellNode's equality, not node indices.
        var matchedLeftCells = cellMatches.Select(m => cellAlignment.LeftNodes[m.Left]).ToHashSet();
        var matchedRightCells = cellMatches.Select(m => cellAlignment.RightNodes[m.Right]).ToHashSet();

        // Process left (deleted) tables
        foreach (var tableGroup in cellAlignment.LeftNodes.GroupBy(n => n.TableId))
        {
            // Tables in an aligned pair are skipped. Their cell matches were dropped earlier, so
            // every cell would look unmatched and the table would be reported as deleted.
            var tableId = tableGroup.Key;

            // Skip if this table is involved in a pair
            if (alignedPairs.Any(p => p.LeftTableId == tableId))
                continue;

            // Check for unmatched cells
            var unmatchedCells = tableGroup.Where(n => !matchedLeftCells.Contains(n)).ToList();

            // Every cell matched into some other table, so the table is reported neither as
            // deleted nor through its cells.
            if (unmatchedCells.Count == 0)
                continue;

            // A wholly unmatched table is reported only by its ID, and its cells are not added to
            // deletedCells. Groups come from existing nodes, so a group is never empty.
            if (unmatchedCells.Count == tableGroup.Count())
            {
                // All cells in table are unmatched - fully deleted table
                deletedTables.Add(tableId);
            }
            else
            {
                // Some cells unmatched - deleted cells within partially matched table
                deletedCells.AddRange(unmatchedCells);
            }
        }

        // Process right (inserted) tables
        foreach (var tableGroup in cellAlignment.RightNodes.GroupBy(n => n.TableId))
        {
            // Same rules as the left side, applied to right tables and reported as insertions.
            var tableId = tableGroup.Key;

            // Skip if this table is involved in a pair
            if (alignedPairs.Any(p => p.RightTableId == tableId))
                continue;

            // Check for unmatched cells
            var unmatchedCells = tableGroup.Where(n => !matchedRightCells.Contains(n)).ToList();

            if (unmatchedCells.Count == 0)
                continue;

            if (unmatchedCells.Count == tableGroup.Count())
            {
                // All cells in table are unmatched - fully inserted table
                insertedTables.Add(tableId);
            }
            else
            {
                // Some cells unmatched - inserted cells within partially matched table
                insertedCells.AddRange(unmatchedCells);
            }
        }

        return (deletedTables, insertedTables, deletedCells, insertedCells);
    }
}
