using System;
using System.Collections.Generic;

using Lornetec.BipartiteMatching.Graph;
using Lornetec.Utilities.NetStandard.Algorithms;

namespace Lornetec.Html.Compare.Comparison.Tables.Nested;

/// <summary>
/// Represents the orchestrated alignment produced from table and cell alignments.
/// </summary>
/// <param name="TablePairs">Accepted table alignment pairs.</param>
/// <param name="CellMatches">Accepted cell bipartite matches.</param>
/// <param name="DeletedTableIds">Table IDs that were deleted.</param>
/// <param name="InsertedTableIds">Table IDs that were inserted.</param>
/// <param name="DeletedCells">Unmatched cell nodes in partially matched left tables.</param>
/// <param name="InsertedCells">Unmatched cell nodes in partially matched right tables.</param>
internal sealed record OrchestratedAlignment(
    IReadOnlyList<AlignmentPair> TablePairs,
    IReadOnlyList<BipartiteEdge> CellMatches,
    ISet<int> DeletedTableIds,
    ISet<int> InsertedTableIds,
    IReadOnlyList<NestedCellNode> DeletedCells,
    IReadOnlyList<NestedCellNode> InsertedCells);
