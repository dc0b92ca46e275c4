/*
 * Aligns the nested tables of two table trees by matching only their leaf nodes. Both trees are
 * flattened into node lists, and the leaf signatures are matched with
 * StringDiffMatching.FindMaximalNonCrossingMatching. The matched positions are mapped back to full
 * node-list indices. The edges are then turned into alignment pairs, and only pairs that touch a
 * leaf on either side are kept.
 */
using System.Linq;
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.BipartiteMatching.Graph;
using Lornetec.Html.Compare.Comparison.Alignment;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Extensions;
using HtmlAgilityPack;

namespace Lornetec.Html.Compare.Comparison.Tables.Nested;

internal static class NestedTableAligner
{
    public static NestedTableAlignment Align(HtmlTable left, HtmlTable right)
    {
        var leftNodes = NestedTableNodeBuilder.Build(left);
        var rightNodes = NestedTableNodeBuilder.Build(right);
        var edges = ComputeLeafMatching(leftNodes, rightNodes);
        // A pair survives if its left or its right node is a leaf, so pairs made only of non-leaf
        // nodes are dropped. The pair indices still refer to the full node lists.
        var pairs = edges.ToAlignmentPairs(leftNodes.Count, rightNodes.Count)
            .Where(p => (p.Left.HasValue && leftNodes[p.Left.Value].IsLeaf)
                        || (p.Right.HasValue && rightNodes[p.Right.Value].IsLeaf))
            .ToList();
        return new NestedTableAlignment(leftNodes, rightNodes, pairs);
    }

    private static IEnumerable<BipartiteEdge> ComputeLeafMatching(
        List<NestedTableNode> leftNodes, List<NestedTableNode> rightNodes)
    {
        var leftLeafIndices = leftNodes.SelectWithIndex()
            .Where(p => p.Item1.IsLeaf)
            .Select(p => p.Item2)
            .ToList();
        var rightLeafIndices = rightNodes.SelectWithIndex()
            .Where(p => p.Item1.IsLeaf)
            .Select(p => p.Item2)
            .ToList();

        // When either side has no leaves, there is nothing to match and no edges are returned.
        if (leftLeafIndices.Count == 0 || rightLeafIndices.Count == 0)
        {
            return Enumerable.Empty<BipartiteEdge>();
        }

        var leftSignatures = leftLeafIndices.Select(i => leftNodes[i].Signature).ToList();
        var rightSignatures = rightLeafIndices.Select(i => rightNodes[i].Signature).ToList();

        // The matcher sees only leaf signatures, so its indices are positions within the leaf-only
        // lists.
        var matchingEdges = StringDiffMatching.FindMaximalNonCrossingMatching(leftSignatures, rightSignatures);

        // Maps leaf-list positions back to node indices. For example, with left leaves at nodes
        // [1, 3], m.LeftIndex 1 becomes node 3.
        return matchingEdges.Select(m =>
            new BipartiteEdge(leftLeafIndices[m.LeftIndex], rightLeafIndices[m.RightIndex], m.MatchingTextLen));
    }
}
