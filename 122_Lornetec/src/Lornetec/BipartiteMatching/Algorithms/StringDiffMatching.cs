/*
 * Aligns two lists of lines by the characters they share. GetBipartiteEdges joins each list with
 * newlines, diffs the two joined strings, and totals the equal characters each left line shares
 * with each right line, giving one weighted edge per line pair. The private dynamic program keeps
 * the chain of those edges with the highest total, and the public entry points turn the chosen
 * edges into MatchingEdge values. The low-index variant may swap each chosen edge for an earlier
 * edge in its group, and AddZeroCostEdgesBetweenMatches is a separate pass that pairs unmatched
 * lines diagonally at zero cost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.BipartiteMatching.Graph;
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Ranges;

namespace Lornetec.BipartiteMatching.Algorithms
{
    public static class StringDiffMatching
    {
        public static IEnumerable<MatchingEdge> FindMaximalNonCrossingMatching(IEnumerable<string> leftStrings, IEnumerable<string> rightString)
        {
            // Both inputs are materialized once, so the indices used to build edges can be
            // resolved back to strings by MatchingEdge.From; an input that is already an
            // IReadOnlyList is reused as is.
            var leftArray = leftStrings as IReadOnlyList<string> ?? leftStrings.ToArray();
            var rightArray = rightString as IReadOnlyList<string> ?? rightString.ToArray();
            // The dynamic program indexes edges by position, so they are listed first.
            var bipartiteEdges = GetBipartiteEdges(leftArray, rightArray).ToList();
            var allMatches = FindMaximalNonCrossingMatching(bipartiteEdges);

            return allMatches.Select(edge => MatchingEdge.From(edge, leftArray, rightArray));
        }

        public static IEnumerable<MatchingEdge> FindMaximalNonCrossingMatchingWithLowIndexBias(
            IEnumerable<string> leftStrings,
            IEnumerable<string> rightString,
            char[] sentinels,
            int minWeightThreshold = 10)
        {
            var leftArray = leftStrings as IReadOnlyList<string> ?? leftStrings.ToArray();
            var rightArray = rightString as IReadOnlyList<string> ?? rightString.ToArray();
            var bipartiteEdges = GetBipartiteEdges(leftArray, rightArray, sentinels).ToList();
            // Listed so it can become the hash set of chosen edges inside FilteredAllMatches.
            var allMatches = FindMaximalNonCrossingMatching(bipartiteEdges).ToList();

            // Here e is every edge, i is the chosen matching and n is the minimum weight.
            IEnumerable<BipartiteEdge> FilteredAllMatches(List<BipartiteEdge> e, List<BipartiteEdge> i, int n)
            {
                var maximums = i.ToHashSet();
                BipartiteEdge? previous = null;

                // The edge list is cut after each chosen edge, and groups whose last edge is not
                // chosen are dropped, so each remaining group ends in exactly one chosen edge.
                return e
                    .SplitAfter(maximums.Contains)
                    .Where(group => maximums.Contains(group.Last()))
                    .Select(group =>
                    {
                        var lastInGroup = group.Last();

                        // Find matchings that have a cost similar to the otherwise globally optimal matching.
                        var threshold = Math.Max(n, lastInGroup.Cost * 0.5);
                        // The first edge in group order wins if it exceeds the threshold, shares
                        // its left or right index with the chosen edge, and shares neither index
                        // with the previous group's chosen edge.
                        foreach (var current in group.Where(e => e.Cost > threshold && EdgeNotAdjacentToEdge(e, lastInGroup) && (!previous.HasValue || !EdgeNotAdjacentToEdge(e, previous.Value))))
                        {
                            // previous records the chosen edge, not its replacement, so the next
                            // group is checked against the optimal matching.
                            previous = lastInGroup;
                            return current;
                        }

                        // No threshold matching was found, use the vanilla globally optimal matching.
                        previous = lastInGroup;
                        return lastInGroup;
                    });
            }

            return FilteredAllMatches(bipartiteEdges, allMatches, minWeightThreshold)
                .Select(edge => MatchingEdge.From(edge, leftArray, rightArray));
        }

        /// <summary>
        /// Returns true when the two edges share a left index or a right index; callers negate it
        /// to demand no shared index.
        /// </summary>
        private static bool EdgeNotAdjacentToEdge(BipartiteEdge lhs, BipartiteEdge adj)
        {
            return lhs.Left == adj.Left || lhs.Right == adj.Right;
        }

        #region FindMaximalNonCrossingMatching

        /// <summary>
        /// Solves the weighted maximal bipartite matching without crossing using a dynamic programming approach.
        /// The idea is to first create an index for each overlapping edge (portions of two edges that overlap) and
        /// construct the chain finding algorithm for overlapping edges.
        /// </summary>
        private static IEnumerable<BipartiteEdge> FindMaximalNonCrossingMatching(List<BipartiteEdge> bipartiteEdges)
        {
            // Also guards dp[0] below, which needs at least one edge.
            if (!bipartiteEdges.Any())
                return Enumerable.Empty<BipartiteEdge>();

            // Entry k belongs to the pair of edges k and k+1 and becomes the predecessor limit for
            // edge k+1.
            var overlapIndices = new List<int>();
            // -1 means no change has been seen yet, and the edge then gets no predecessor.
            var overlapIndexLowering = -1;
            var overlapIndexRaising = -1;
            foreach (var ((edge, previousEdge), index) in bipartiteEdges
                .SelectPairwise()
                .SelectWithIndex())
            {
                if (previousEdge.Left != edge.Left)
                {
                    overlapIndexLowering = index;
                }

                if (previousEdge.Right != edge.Right)
                {
                    overlapIndexRaising = index;
                }

                // Taking the minimum puts the predecessor at or before the last change of both
                // Left and Right.
                overlapIndices.Add(Math.Min(overlapIndexLowering, overlapIndexRaising));
            }

            var maximumCostTotal = 0;
            // dp[k] holds the best total over edges 0..k. IsBest marks that edge k itself ends
            // that chain, and Previous is -1 or the index of an earlier IsBest node.
            var dp = new List<Node>(bipartiteEdges.Count)
            {
                new(bipartiteEdges[0].Cost, -1, true),
            };
            // Example with edges (0,0,5), (0,1,3), (1,1,4), (1,2,2): the limits are -1, 0, 1, and
            // dp becomes 5, 5, 9 (best, Previous 0), 9. Reconstruction then yields edges 0 and 2
            // with a total of 9.
            foreach (var (edge, previousIndex) in EnumerableExtensions.Zip(bipartiteEdges.Skip(1), overlapIndices))
            {
                var currentTotal = edge.Cost + (previousIndex >= 0 ? dp[previousIndex].Cost : 0);
                // The comparison is strict, so on a tie the earlier chain is kept.
                if (currentTotal > dp.Last().Cost)
                {
                    // Totals of best nodes strictly increase, so the last best node holds the
                    // overall maximum.
                    maximumCostTotal = dp.Count;
                    // If the predecessor node did not take its own edge, this follows its link to
                    // the best node with the same cost, so Previous only ever points at nodes
                    // whose edge was taken.
                    var previous = previousIndex >= 0 ? dp[previousIndex].IsBest ? previousIndex : dp[previousIndex].Previous : -1;
                    dp.Add(new Node(currentTotal, previous, true));
                }
                else
                {
                    var last = dp.Last();
                    // A carried node points at the latest best node, whose cost it repeats.
                    var previous = last.IsBest ? dp.Count - 1 : last.Previous;
                    dp.Add(new Node(last.Cost, previous, false));
                }
            }

            // Reconstruct the indices
            var indices = new List<int> { maximumCostTotal };
            // Each link lands on a best node, so every collected index is a chosen edge.
            for (var it = dp[maximumCostTotal]; it.Previous != -1; it = dp[it.Previous])
            {
                indices.Add(it.Previous);
            }

            // The reconstructed chain must add up to the stored best total.
            Assert.That(dp[maximumCostTotal].Cost == indices.Sum(i => bipartiteEdges[i].Cost), "dp[bestIndex].Cost == indices.Sum(i => bipartiteEdges[i].Cost)");
            // Indices were collected from last to first, so they are reversed into ascending
            // order.
            return indices.EnumerateReversed().Select(i => bipartiteEdges[i]);
        }

        #endregion FindMaximalNonCrossingMatching

        /// <summary>
        /// Post-processes the given edges (from <see cref="FindMaximalNonCrossingMatching(IEnumerable{string},IEnumerable{string})"/> in this class) and adds any missing edges that are completely aligned
        /// (i.e. have 0 cost).
        /// </summary>
        public static IEnumerable<MatchingEdge> AddZeroCostEdgesBetweenMatches(
            IEnumerable<MatchingEdge> edges,
            IEnumerable<string> leftStrings,
            IEnumerable<string> rightStrings)
        {
            // Only line lengths are kept; they fill the MatchingEdge fields, and the array sizes
            // bound the trailing fill.
            var leftStringsArr = leftStrings.Select(x => x.Length).ToArray();
            var rightStringsArr = rightStrings.Select(x => x.Length).ToArray();

            var prevIndexLeftIndex = 0;
            var prevIndexRightIndex = 0;
            foreach (var edge in edges)
            {
                // Gaps are measured from the position just after the previous match.
                var leftIndexDiff = edge.LeftIndex - prevIndexLeftIndex;
                var rightIndexDiff = edge.RightIndex - prevIndexRightIndex;
                var minIndexDiff = Math.Min(leftIndexDiff, rightIndexDiff);
                for (var i = 0; i < minIndexDiff; ++i)
                {
                    yield return new MatchingEdge(
                        prevIndexLeftIndex + i,
                        prevIndexRightIndex + i,
                        leftStringsArr[prevIndexLeftIndex + i],
                        rightStringsArr[prevIndexRightIndex + i],
                        0);
                }

                yield return edge;
                // The next gap starts right after this match on both sides.
                prevIndexLeftIndex = edge.LeftIndex + 1;
                prevIndexRightIndex = edge.RightIndex + 1;
            }

            // After the last match, leftover lines are paired diagonally until the shorter side
            // runs out.
            var leftIndexDiffBack = leftStringsArr.Length - prevIndexLeftIndex;
            var rightIndexDiffBack = rightStringsArr.Length - prevIndexRightIndex;
            var minIndexDiffBack = Math.Min(leftIndexDiffBack, rightIndexDiffBack);
            for (var i = 0; i < minIndexDiffBack; ++i)
            {
                yield return new MatchingEdge(
                    prevIndexLeftIndex + i,
                    prevIndexRightIndex + i,
                    leftStringsArr[prevIndexLeftIndex + i],
                    rightStringsArr[prevIndexRightIndex + i],
                    0);
            }
        }

        /// <summary>
        /// Post-processes the given edges (from <see
        /// cref="FindMaximalNonCrossingMatching(IEnumerable{string},IEnumerable{string})"/> in this class) and adds any missing edges that are
        /// completely aligned (i.e. have 0 cost).
        /// </summary>
        public static IEnumerable<BipartiteEdge> AddZeroCostEdgesBetweenMatches(
            this IEnumerable<BipartiteEdge> edges,
            IEnumerable<string> leftStrings,
            IEnumerable<string> rightStrings)
        {
            // Only the line counts matter here; they bound the trailing fill.
            var leftStringsArr = leftStrings.Select(x => x.Length).ToArray();
            var rightStringsArr = rightStrings.Select(x => x.Length).ToArray();

            var prevIndexLeftIndex = 0;
            var prevIndexRightIndex = 0;
            foreach (var edge in edges)
            {
                var leftIndexDiff = edge.Left - prevIndexLeftIndex;
                var rightIndexDiff = edge.Right - prevIndexRightIndex;
                var minIndexDiff = Math.Min(leftIndexDiff, rightIndexDiff);

                for (var i = 0; i < minIndexDiff; ++i)
                {
                    yield return new BipartiteEdge(prevIndexLeftIndex + i, prevIndexRightIndex + i, 0);
                }
                yield return edge;

                prevIndexLeftIndex = edge.Left + 1;
                prevIndexRightIndex = edge.Right + 1;
            }

            var leftIndexDiffBack = leftStringsArr.Length - prevIndexLeftIndex;
            var rightIndexDiffBack = rightStringsArr.Length - prevIndexRightIndex;
            var minIndexDiffBack = Math.Min(leftIndexDiffBack, rightIndexDiffBack);

            for (var i = 0; i < minIndexDiffBack; ++i)
            {
                yield return new BipartiteEdge(prevIndexLeftIndex + i, prevIndexRightIndex + i, 0);
            }
        }

        /// <summary>
        /// Produces each element's character span in the joined string, tagged with its index:
        /// ["ab","cde"] with "\n" gives [0,2) for 0 and [3,6) for 1, and separators belong to no
        /// span.
        /// </summary>
        private static IEnumerable<Range<int, int>> SplitRanges(IEnumerable<string> array, string separator)
        {
            var cursor = 0;
            foreach (var (element, index) in array.SelectWithIndex())
            {
                yield return new Range<int, int>(cursor, cursor + element.Length, index);
                cursor += element.Length + separator.Length;
            }
        }

        public static IEnumerable<BipartiteEdge> GetBipartiteEdges(
            IReadOnlyCollection<string> leftArray,
            IReadOnlyCollection<string> rightArray,
            char[] sentinels = null)
        {
            // The newline-joined layout matches the spans from SplitRanges, so diff positions can
            // be mapped back to line indices.
            var leftCombined = leftArray.StringJoin("\n");
            var rightCombined = rightArray.StringJoin("\n");
            var leftRange = SplitRanges(leftArray, "\n");
            var rightRange = SplitRanges(rightArray, "\n");

            // Only runs the diff reports as equal are kept, each as a start/end pair on both
            // sides.
            var diffClues = SuffixAutomaton.BasicDiffExtended(leftCombined, rightCombined, sentinels: sentinels)
                                           .Where(x => x.Value is Equal)
                                           .Select(x => (x.Key, x.Key + x.Value))
                                           .ToArray();
            var leftLengths = diffClues.Select(kv => new Range<int>(kv.Item1.Left, kv.Item2.Left));
            var rightLengths = diffClues.Select(kv => new Range<int>(kv.Item1.Right, kv.Item2.Right));
            // Pieces of the equal runs, each tagged with the line index it falls in, as returned
            // by the selector.
            var leftRanges = leftRange.RangeZip(leftLengths, (_, row, _) => row.Value);
            var rightRanges = rightRange.RangeZip(rightLengths, (_, row, _) => row.Value);


            // Shared character totals accumulate here per (left line, right line) pair.
            var ret = new DefaultDictionary<(int Left, int Right), int>();

            using var leftEnumerator = leftRanges.GetEnumerator();
            using var rightEnumerator = rightRanges.GetEnumerator();

            var leftMoveNext = leftEnumerator.MoveNext();
            var rightMoveNext = rightEnumerator.MoveNext();
            var left = leftEnumerator.Current;
            var right = rightEnumerator.Current;

            while (leftMoveNext && rightMoveNext)
            {
                // Each step consumes the same number of characters on both sides; the shorter
                // piece is consumed and the longer is trimmed from its start.
                var min = Math.Min(left.AssertNotNull().Length(), right.AssertNotNull().Length());
                ret[(left.Value, right.Value)] += min;

                if (left.Length() == min)
                {
                    leftMoveNext = leftEnumerator.MoveNext();
                    left = leftEnumerator.Current;
                }
                else
                {
                    left = new Range<int, int>(left.Start + min, left.End, left.Value);
                }

                if (right.Length() == min)
                {
                    rightMoveNext = rightEnumerator.MoveNext();
                    right = rightEnumerator.Current;
                }
                else
                {
                    right = new Range<int, int>(right.Start + min, right.End, right.Value);
                }
            }

            // Yields one edge per line pair that shares characters, with the shared count as its
            // cost, in the dictionary's enumeration order.
            return ret.Select(kv => new BipartiteEdge(kv.Key.Left, kv.Key.Right, kv.Value));
        }
    }
}
