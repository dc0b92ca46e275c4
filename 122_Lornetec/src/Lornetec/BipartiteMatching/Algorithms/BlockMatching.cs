using Lornetec.BipartiteMatching.Graph;
using Lornetec.Collections;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.BipartiteMatching.Algorithms
{
    public static partial class BlockMatching
    {
        /// <summary>
        /// Order matters, since chaining is decided between consecutive edges. The result is a
        /// subsequence in input order. Null predicates treat every position as transparent.
        /// </summary>
        public static IEnumerable<BipartiteEdge> FindOptimalAlignment(
          IReadOnlyList<BipartiteEdge> edges,
          Func<int, bool> leftTransparent   = null,
          Func<int, bool> rightTransparent  = null)
        {
                // This also guards FindTransparentIndices, whose Max calls throw on an empty list.
                if (edges.Count == 0)
                {
                    return Enumerable.Empty<BipartiteEdge>();
                }

                leftTransparent  ??= _ => true;
                rightTransparent ??= _ => true;

                var transparentIndices  = FindTransparentIndices(edges, leftTransparent, rightTransparent);
                var lastBestIndex       = 0;

                var dp = new List<DpNode>(edges.Count)
                {
                    new DpNode(edges[0].Cost, Previous: -1, IsBest: true)
                };

                // For a particular edge e, consider two cases when advancing from
                // the previous edge:
                //
                // 1. e can extend the optimal alignment so far, or
                // 2. e creates a new optimal alignment from the sum of its parts.
                //
                // The largest cost dp[i] gives the end of the most optimal alignment
                // so far, as at least one edge in the list must be present at alignment.
                //
                foreach (var ( edge, transparentIndex ) in EnumerableExtensions.Zip(edges.Skip(1), transparentIndices))
                {
                    // transparentIndex is -1 when this edge extends no earlier alignment. Example:
                    // costs 5 then 3 with index 0 give node 1 cost 8; with -1 the 3 loses to 5,
                    // and node 1 carries 5 without being best.
                    var cost = edge.Cost;

                    if (transparentIndex >= 0)
                    {
                        cost += dp[transparentIndex].GetCost();
                    }

                    // A tie goes to the later edge. dp.Last() always holds the running maximum,
                    // because the else branch copies that maximum forward.
                    if (cost >= dp.Last().GetCost())
                    {
                        // Add a new edge matching at the end of the alignment.  Implicitly
                        // the preceding edges in that alignment have not begun, because they
                        // are included within this match; they are potentially within some
                        // other.
                        //
                        lastBestIndex = dp.Count;

                        // Links always point at an IsBest node. A non-best node only carries a
                        // cost forward, so jump to the node it carries that cost from.
                        var previousIndex = 
                            transparentIndex  >= 0      ? 
                            dp[transparentIndex].GetIsBest()     ? 
                            transparentIndex               : 
                            dp[transparentIndex].GetPrevious()   : 
                            -1;

                        dp.Add(new DpNode(cost, previousIndex, IsBest: true));
                    }
                    else
                    {
                        // The general optimal alignment already found is better, as we include
                        // none of this edge.  Instead inherit the matching sequence from the
                        // previous edge in the alignment.
                        //
                        // Implicitly the previous edge is also now known to be in the alignment,
                        // and this edge is begun (that is, to the right or below).
                        //
                        var previous = dp.Last();
                        var previousIndex = previous.GetIsBest() ? dp.Count - 1 : previous.GetPrevious();

                        dp.Add(new DpNode(previous.GetCost(), previousIndex, IsBest: false));
                    }
                }

                var indices = new List<int>() { lastBestIndex };
                var node    = dp[lastBestIndex];

                while (node.GetPrevious() != -1)
                {
                    indices.Add(node.GetPrevious());
                    node = dp[node.GetPrevious()];
                }

                // This holds because each link points at a best node whose cost is its own edge's
                // cost plus its predecessor's.
                Assert.That(dp[lastBestIndex].GetCost() == indices.Sum(i => edges[i].Cost), "dp[bestIndex].Cost == indices.Sum(i => edges[i].Cost)");

                // Backtracking collected the indices from the end, so reverse them into input
                // order.
                return indices
                    .EnumerateReversed()
                    .Select(i => edges[i]);
            
        }

        /// <summary>
        /// Returns one entry per edge after the first: the dp index that edge may extend, or -1.
        /// </summary>
        private static List<int> FindTransparentIndices(IReadOnlyList<BipartiteEdge> edges, Func<int, bool> leftTransparent, Func<int, bool> rightTransparent)
        {
            var leftPrefix  = BuildOpaquePrefix(leftTransparent   , edges.Max(edge => edge.Left));
            var rightPrefix = BuildOpaquePrefix(rightTransparent  , edges.Max(edge => edge.Right));

            var indices     = new List<int>(edges.Count);
            var lastLeft    = 0;
            var lastRight   = 0;

            foreach (var ((prev, next), index) in edges.SelectPairwise().SelectWithIndex())
            {
                int leftIndex;

                if (next.Left != prev.Left)
                {
                    leftIndex = index;
                    lastLeft  = index + 1;
                }
                else if (IsTransparentRange(opaquePrefix: rightPrefix, from: edges[lastLeft].Right, to: next.Right))
                {
                    // This edge has the same Left as its predecessor. It may still follow it if
                    // every Right position from edges[lastLeft].Right up to next.Right is
                    // transparent; otherwise it falls back before lastLeft, which gives -1 when
                    // lastLeft is 0.
                    leftIndex = index;
                }
                else
                {
                    leftIndex = lastLeft - 1;
                }

                int rightIndex;

                if (next.Right != prev.Right)
                {
                    rightIndex = index;
                    lastRight  = index + 1;
                }
                else if (IsTransparentRange(opaquePrefix: leftPrefix, from: edges[lastRight].Left, to: next.Left))
                {
                    rightIndex = index;
                }
                else
                {
                    rightIndex = lastRight - 1;
                }

                // Taking the smaller index keeps whichever side is more restrictive.
                var min = Math.Min(leftIndex, rightIndex);

                indices.Add(min);
            }

            return indices;
        }

        /// <param name="isTransparent">
        /// Tells whether the element at an index is transparent.
        /// </param>
        /// <param name="maxIndex">
        /// The largest index to cover.
        /// </param>
        /// <returns>
        /// A prefix sum of the counts of opaque items, from which you can subtract
        /// in order to check if a range is fully transparent.
        /// </returns>
        private static int[] BuildOpaquePrefix(Func<int, bool> isTransparent, int maxIndex)
        {
            // prefix[k] counts opaque positions below k, and the extra slot lets a range end at
            // maxIndex + 1. Example: transparent, opaque, transparent gives 0, 0, 1, 1.
            var prefix = new int[maxIndex + 2];

            for (var index = 0; index <= maxIndex; index++)
            {
                prefix[index + 1] = prefix[index] + (isTransparent(index) ? 0 : 1);
            }

            return prefix;
        }

        /// <summary>
        /// Tells whether the specified (half-open) range has no opaque elements.
        /// </summary>
        /// <param name="opaquePrefix">opaque prefix sum array from <see cref="BuildOpaquePrefix(Func{int, bool}, int)"/> </param>
        /// <param name="from">left edge of range</param>
        /// <param name="to">right edge of range</param>
        /// <returns>true if the range contains no opaque elements, false if any element is opaque</returns>
        internal static bool IsTransparentRange(int[] opaquePrefix, int from, int to) => to <= from || (opaquePrefix[to] == opaquePrefix[from]);
    }
}
