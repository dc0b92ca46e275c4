using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.BipartiteMatching.Graph;
using Lornetec.Utilities.NetStandard.Algorithms;

namespace Lornetec.Html.Compare.Comparison.Alignment;

internal static class MatchingEdgeExtensions
{
    /// <summary>Convert matching edges to linear alignment pairs using paper order.</summary>
    /// <param name="matches">The matching edges in paper order (ordered by the "keep" side).</param>
    /// <param name="maxLeft">The last valid index in the left sequence.</param>
    /// <param name="maxRight">The last valid index in the right sequence.</param>
    /// <returns>The alignment pairs in old/new order.</returns>
    public static IEnumerable<AlignmentPair> ToAlignmentPairs
    (
        this IEnumerable<BipartiteEdge> matches,
        int maxLeft,
        int maxRight
    )
    {
        // Starting one before index zero makes the first edge emit every unmatched item from zero
        // up to its own index.
        int left = -1;
        int right = -1;

        foreach (BipartiteEdge edge in matches)
        {
            // Left items skipped before this edge are removals, and they are emitted before the
            // additions. Edges are assumed to rise on both sides, because a backward edge yields
            // an empty range.
            foreach (int removed in Range(left + 1, edge.Left))
            {
                yield return new AlignmentPair(removed, default);
            }

            foreach (int added in Range(right + 1, edge.Right))
            {
                yield return new AlignmentPair(default, added);
            }

            // Edge (2,1) after (0,0) yields removal 1, then the kept pair (2,1).
            yield return new AlignmentPair(edge.Left, edge.Right);
            left = edge.Left;
            right = edge.Right;
        }

        // After the last edge the remaining items become removals. This range stops before
        // maxLeft, so maxLeft behaves as a count here. With no edges and maxLeft 3 it yields 0, 1
        // and 2.
        foreach (int removed in Range(left + 1, maxLeft))
        {
            yield return new AlignmentPair(removed, default);
        }

        foreach (int added in Range(right + 1, maxRight))
        {
            yield return new AlignmentPair(default, added);
        }
    }

    /// <summary>Convert matching edges to linear alignment pairs using paper order.</summary>
    /// <param name="matches">The matching edges in paper order (ordered by the "keep" side).</param>
    /// <param name="maxLeft">The last valid index in the left sequence.</param>
    /// <param name="maxRight">The last valid index in the right sequence.</param>
    /// <returns>The alignment pairs in old/new order.</returns>
    public static IEnumerable<AlignmentPair> ToAlignmentPairs
    (
        this IEnumerable<MatchingEdge> matches,
        int maxLeft,
        int maxRight
    )
    {
        // This overload follows the same rules as the BipartiteEdge one above.
        int left = -1;
        int right = -1;

        foreach (MatchingEdge edge in matches)
        {
            foreach (int removed in Range(left + 1, edge.LeftIndex))
            {
                yield return new AlignmentPair(removed, default);
            }

            foreach (int added in Range(right + 1, edge.RightIndex))
            {
                yield return new AlignmentPair(default, added);
            }

            yield return new AlignmentPair(edge.LeftIndex, edge.RightIndex);
            left = edge.LeftIndex;
            right = edge.RightIndex;
        }

        foreach (int removed in Range(left + 1, maxLeft))
        {
            yield return new AlignmentPair(removed, default);
        }

        foreach (int added in Range(right + 1, maxRight))
        {
            yield return new AlignmentPair(default, added);
        }
    }

    private static IEnumerable<int> Range(int start, int count)
    {
        // An end at or below start gives an empty range rather than a negative count, so
        // Enumerable.Range never throws. For example, Range(4, 2) is empty.
        return Enumerable.Range(start, Math.Max(0, count - start));
    }
}
