/*
 * Finds pairs of equal positions in two sequences with the patience method. Common leading and
 * trailing runs are matched directly. Elements that occur exactly once in each remaining range
 * then serve as anchors, and only their longest order-preserving chain is kept. The gaps between
 * anchors are handled again the same way. FindMatches starts the recursion with the full ranges
 * and one shared list that every level appends to, so the order of the appends is what keeps the
 * result sorted by both Left and Right.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.CDiff
{
    public static class PatienceDiff
    {
        /// <summary>
        /// comparer decides equality and also keys the occurrence counts; isAnchorable, when given,
        /// only stops elements from becoming anchors, and they can still match inside the prefix
        /// and suffix runs.
        /// </summary>
        public static IReadOnlyList<PatienceMatch> FindMatches<T>(IReadOnlyList<T> left, IReadOnlyList<T> right,
                                                                      IEqualityComparer<T> comparer = null,
                                                                      Func<T, bool> isAnchorable = null)
        {
            comparer ??= System.Collections.Generic.EqualityComparer<T>.Default;
            var matches = new List<PatienceMatch>();
            FindMatchesCore(left, 0, left.Count, right, 0, right.Count, comparer, isAnchorable, matches);
            return matches;
        }

        /// <summary>
        /// Works on the half-open ranges [leftBegin, leftEnd) and [rightBegin, rightEnd) and
        /// appends their matches in ascending order; callers rely on this, since each anchor is
        /// added straight after the recursive call for the gap before it returns.
        /// </summary>
        private static void FindMatchesCore<T>(IReadOnlyList<T> left, int leftBegin, int leftEnd,
                                                  IReadOnlyList<T> right, int rightBegin, int rightEnd,
                                                  IEqualityComparer<T> comparer, Func<T, bool> isAnchorable,
                                                  ICollection<PatienceMatch> matches)
        {
            while (leftBegin < leftEnd && rightBegin < rightEnd && comparer.Equals(left[leftBegin], right[rightBegin]))
            {
                matches.Add(new PatienceMatch(leftBegin, rightBegin));
                ++leftBegin;
                ++rightBegin;
            }

            // Suffix pairs are found from the end backwards, so they are held aside and appended
            // reversed after everything in between; the begin checks keep this loop from reusing
            // elements the prefix already took. For left a b c against right a x c, the prefix
            // gives (0,0), the suffix gives (2,2), and b against x has no shared unique anchor, so
            // the result is (0,0), (2,2).
            var suffixMatches = new List<PatienceMatch>();
            while (leftBegin < leftEnd && rightBegin < rightEnd && comparer.Equals(left[leftEnd - 1], right[rightEnd - 1]))
            {
                --leftEnd;
                --rightEnd;
                suffixMatches.Add(new PatienceMatch(leftEnd, rightEnd));
            }

            // Once either side is used up nothing in between can match, so only the stored suffix
            // remains.
            if (leftBegin >= leftEnd || rightBegin >= rightEnd)
            {
                AppendReversed(suffixMatches, matches);
                return;
            }

            var lcs = ComputeLongestCommonSubsequence(left, leftBegin, leftEnd, right, rightBegin, rightEnd, comparer, isAnchorable);
            // With no anchor the middle range gets no matches at all; repeated elements are not
            // searched any further.
            if (lcs.Count == 0)
            {
                AppendReversed(suffixMatches, matches);
                return;
            }

            var segmentLeftBegin = leftBegin;
            var segmentRightBegin = rightBegin;

            // Anchors ascend in both Left and Right, so each gap before an anchor is a valid
            // sub-range on both sides, and its matches all sort before that anchor.
            for (var i = 0; i < lcs.Count; i++)
            {
                var match = lcs[i];
                FindMatchesCore(left, segmentLeftBegin, match.Left,
                                right, segmentRightBegin, match.Right,
                                comparer, isAnchorable, matches);

                matches.Add(match);
                segmentLeftBegin = match.Left + 1;
                segmentRightBegin = match.Right + 1;
            }

            // The tail after the last anchor goes in before the stored suffix, which keeps the
            // order.
            FindMatchesCore(left, segmentLeftBegin, leftEnd,
                            right, segmentRightBegin, rightEnd,
                            comparer, isAnchorable, matches);
            AppendReversed(suffixMatches, matches);
        }

        private static void AppendReversed(IEnumerable<PatienceMatch> source, ICollection<PatienceMatch> destination)
        {
            foreach (var match in source.Reverse())
            {
                destination.Add(match);
            }
        }

        private static List<PatienceMatch> ComputeLongestCommonSubsequence<T>(IReadOnlyList<T> left, int leftBegin, int leftEnd,
                                                                                 IReadOnlyList<T> right, int rightBegin, int rightEnd,
                                                                                 IEqualityComparer<T> comparer, Func<T, bool> isAnchorable)
        {
            // Counts cover only the current ranges, so an element repeated elsewhere in the full
            // input can still anchor here.
            var leftOccurrences = CountOccurrences(left, leftBegin, leftEnd, comparer);
            var rightOccurrences = CountOccurrences(right, rightBegin, rightEnd, comparer);
            var candidates = new List<PatienceMatch>();

            for (var i = leftBegin; i < leftEnd; i++)
            {
                var value = left[i];
                if (isAnchorable is not null && !isAnchorable(value))
                {
                    continue;
                }

                // Only elements occurring exactly once on each side qualify, which makes
                // FirstIndex the sole right position; candidates come out in ascending Left
                // because the loop walks left in order.
                if (leftOccurrences.TryGetValue(value, out var leftOccurrence) && leftOccurrence.Count == 1 &&
                    rightOccurrences.TryGetValue(value, out var rightOccurrence) && rightOccurrence.Count == 1)
                {
                    candidates.Add(new PatienceMatch(i, rightOccurrence.FirstIndex));
                }
            }

            return LongestIncreasingSubsequenceByRight(candidates);
        }

        private static Dictionary<T, Occurrence> CountOccurrences<T>(IReadOnlyList<T> items, int begin, int end, IEqualityComparer<T> comparer)
        {
            var map = new Dictionary<T, Occurrence>(comparer);
            for (var i = begin; i < end; i++)
            {
                var value = items[i];
                if (map.TryGetValue(value, out var occurrence))
                {
                    map[value] = new Occurrence(occurrence.Count + 1, occurrence.FirstIndex);
                }
                else
                {
                    map.Add(value, new Occurrence(1, i));
                }
            }

            return map;
        }

        /// <summary>
        /// Patience-sort style: tails[k] holds the index of the candidate that ends an increasing
        /// chain of length k+1 with the smallest Right, and prev links each candidate to the one
        /// before it in its chain. The binary search finds the first tail whose Right is not
        /// smaller, so chains rise strictly.
        /// </summary>
        private static List<PatienceMatch> LongestIncreasingSubsequenceByRight(IReadOnlyList<PatienceMatch> matches)
        {
            if (matches.Count == 0)
            {
                return new List<PatienceMatch>();
            }

            var tails = new List<int>();
            var prev = Enumerable.Repeat(-1, matches.Count).ToArray();

            for (var i = 0; i < matches.Count; i++)
            {
                var rightIdx = matches[i].Right;
                int lo = 0, hi = tails.Count;
                while (lo < hi)
                {
                    var mid = lo + ((hi - lo) >> 1);
                    if (matches[tails[mid]].Right < rightIdx) lo = mid + 1;
                    else hi = mid;
                }

                if (lo > 0)
                {
                    prev[i] = tails[lo - 1];
                }

                if (lo == tails.Count)
                {
                    tails.Add(i);
                }
                else
                {
                    tails[lo] = i;
                }
            }

            var result = new List<PatienceMatch>(tails.Count);
            // Walks back from the end of the longest chain through prev until -1, then reverses.
            // For Rights 3, 1, 2: candidate 0 gives tails [0], candidate 1 replaces it giving [1],
            // and candidate 2 extends this to [1, 2] with prev[2] = 1, so the result is candidate
            // 1 then candidate 2.
            for (int i = tails[tails.Count - 1]; i >= 0; i = prev[i])
            {
                result.Add(matches[i]);
            }

            result.Reverse();
            return result;
        }

        /// <summary>
        /// Pairs how often a value appears in the range with the index of its first sighting;
        /// updates replace the whole entry, carrying FirstIndex over unchanged.
        /// </summary>
        private readonly struct Occurrence
        {
            public int Count { get; }
            public int FirstIndex { get; }

            public Occurrence(int count, int firstIndex)
            {
                Count = count;
                FirstIndex = firstIndex;
            }
        }
    }
}
