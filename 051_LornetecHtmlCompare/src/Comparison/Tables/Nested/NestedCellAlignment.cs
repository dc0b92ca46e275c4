using System.Collections.Generic;
using Lornetec.BipartiteMatching.Graph;

namespace Lornetec.Html.Compare.Comparison.Tables.Nested;

/// <summary>
/// Captures the result of recursive cell-pair alignment between two table subtrees.
/// </summary>
internal sealed record NestedCellAlignment(
    IReadOnlyList<NestedCellNode> LeftNodes,
    IReadOnlyList<NestedCellNode> RightNodes,
    IReadOnlyList<BipartiteEdge> Matches);
