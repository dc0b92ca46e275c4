namespace Lornetec.Utilities.NetStandard.Algorithms;

/// <summary>
/// Aligns two lists in order (no crossing matches) by similarity scores.
/// </summary>
public static class ListAligner
{
    /// <summary>
    /// Scores every left item against every right item, giving a [left, right] matrix. Pairs whose
    /// indices differ by more than maxDistance are not compared and score 0; scores are limited to
    /// 0..maxScore.
    /// </summary>
    public static int[,] GetScores<T>(IReadOnlyList<T> left, IReadOnlyList<T> right, Func<T, T, int> comparison,
        int maxDistance, int maxScore)
    {
        var scores = new int[left.Count, right.Count];
        for (var l = 0; l < left.Count; l++)
        {
            for (var r = 0; r < right.Count; r++)
            {
                if (Math.Abs(l - r) > maxDistance)
                {
                    continue;
                }

                scores[l, r] = Math.Clamp(comparison(left[l], right[r]), 0, maxScore);
            }
        }

        return scores;
    }

    /// <summary>
    /// Picks the set of non-crossing matches with the highest total score (only pairs scoring
    /// above 0 can match) and returns the whole alignment in order, see
    /// <see cref="MatchesToAlignment"/>.
    /// </summary>
    public static IReadOnlyList<AlignmentPair> Align<T>(IReadOnlyList<T> left, IReadOnlyList<T> right,
        Func<T, T, int> comparison, int maxDistance, int maxScore)
    {
        var scores = GetScores(left, right, comparison, maxDistance, maxScore);
        var n = left.Count;
        var m = right.Count;

        // best[l, r] is the highest total for left[l..] and right[r..].
        var best = new long[n + 1, m + 1];
        for (var l = n - 1; l >= 0; l--)
        {
            for (var r = m - 1; r >= 0; r--)
            {
                var skip = Math.Max(best[l + 1, r], best[l, r + 1]);
                var match = scores[l, r] > 0 ? best[l + 1, r + 1] + scores[l, r] : long.MinValue;
                best[l, r] = Math.Max(skip, match);
            }
        }

        var matches = new List<(int, int)>();
        int li = 0, ri = 0;
        while (li < n && ri < m)
        {
            if (scores[li, ri] > 0 && best[li, ri] == best[li + 1, ri + 1] + scores[li, ri])
            {
                matches.Add((li, ri));
                li++;
                ri++;
            }
            else if (best[li, ri] == best[li + 1, ri])
            {
                li++;
            }
            else
            {
                ri++;
            }
        }

        return MatchesToAlignment(matches, n, m).ToList();
    }

    /// <summary>
    /// Turns non-crossing matches into a full alignment in order. Before each match, the unmatched
    /// left items come first as (l, null), then the unmatched right items as (null, r); leftovers
    /// after the last match follow the same rule. For matches (1,0) with 2 left and 2 right items:
    /// (0,null), (1,0), (null,1).
    /// </summary>
    public static IEnumerable<AlignmentPair> MatchesToAlignment(IEnumerable<(int Left, int Right)> matches,
        int leftCount, int rightCount)
    {
        var nextLeft = 0;
        var nextRight = 0;
        foreach (var (left, right) in matches.OrderBy(match => match.Left))
        {
            for (; nextLeft < left; nextLeft++)
            {
                yield return new AlignmentPair(nextLeft, null);
            }

            for (; nextRight < right; nextRight++)
            {
                yield return new AlignmentPair(null, nextRight);
            }

            yield return new AlignmentPair(left, right);
            nextLeft = left + 1;
            nextRight = right + 1;
        }

        for (; nextLeft < leftCount; nextLeft++)
        {
            yield return new AlignmentPair(nextLeft, null);
        }

        for (; nextRight < rightCount; nextRight++)
        {
            yield return new AlignmentPair(null, nextRight);
        }
    }
}
