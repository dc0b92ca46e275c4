using System.Collections.Generic;
using System.Linq;
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.BipartiteMatching.Graph;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Comparison.Tables.Nested;

/// <summary>
/// Handles cell-level alignment between two table subtrees.
/// </summary>
internal static class NestedCellAligner
{
    /// <summary>
    /// Aligns cells across two tables using content signatures, regardless of nesting depth.
    /// Recursively collects all cells in both tables (including nested ones), generates
    /// content signatures, and uses string-diff-based matching to find
    /// corresponding cell pairs.
    /// </summary>
    public static NestedCellAlignment Align(HtmlTable left, HtmlTable right)
    {
        // Materialized so the edge indices produced below keep pointing at the same nodes; Build
        // is lazy.
        var leftNodes = NestedCellNodeBuilder.Build(left).ToList();
        var rightNodes = NestedCellNodeBuilder.Build(right).ToList();
        var matches = ComputeMatching(leftNodes, rightNodes).ToList();

        return new NestedCellAlignment(leftNodes, rightNodes, matches);
    }

    private static IEnumerable<BipartiteEdge> ComputeMatching(
        List<NestedCellNode> leftNodes, List<NestedCellNode> rightNodes)
    {
        if (leftNodes.Count == 0 || rightNodes.Count == 0)
        {
            return [];
        }

        var leftSignatures = leftNodes.Select(n => n.Signature).ToList();
        var rightSignatures = rightNodes.Select(n => n.Signature).ToList();

        // Matches never cross, so pairs keep their order on both sides and a cell moved above an
        // earlier match stays unmatched. Each edge carries the matched text length.
        return StringDiffMatching
            .FindMaximalNonCrossingMatching(leftSignatures, rightSignatures)
            .Select(m => new BipartiteEdge(m.LeftIndex, m.RightIndex, m.MatchingTextLen));
    }
}
