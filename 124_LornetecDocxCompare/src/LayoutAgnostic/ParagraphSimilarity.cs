using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.BipartiteMatching.Graph;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Cost-based similarity helpers for deciding whether two paragraphs (or rows) correspond.
/// Every check here computes a bipartite-matching cost between two strings and compares it to a
/// threshold derived from the strings' lengths.
/// </summary>
internal static class ParagraphSimilarity
{
    /// <summary>
    /// Returns the bipartite-matching cost of aligning the two texts — the number of matching
    /// characters between them.
    /// </summary>
    public static int MatchingChars(string left, string right)
    {
        // With no edge returned, FirstOrDefault yields a default entry, so the cost is 0.
        return StringDiffMatching.GetBipartiteEdges(
            [left],
            [right]).FirstOrDefault().Cost;
    }

    /// <summary>
    /// Returns whether a matching cost is strong enough to count as a real correspondence. The
    /// threshold is derived from the overlapping lengths so it tracks both short and long rows.
    /// </summary>
    public static bool IsUsefulMatch(int cost, int leftLength, int rightLength)
    {
        // A zero or negative cost never counts, even when both lengths are zero and the threshold
        // would be 1.
        if (cost <= 0)
        {
            return false;
        }

        // Example: lengths 5 and 30 give overlap 5 and threshold 2; lengths 40 and 50 give 20,
        // capped at 8.
        var overlap = System.Math.Min(leftLength, rightLength);
        // The threshold is at least 1 and at most 8, so long rows never need more than 8 matching
        // characters.
        var threshold = System.Math.Min(8, System.Math.Max(1, overlap / 2));

        return cost >= threshold;
    }

    /// <summary>
    /// Returns whether a matching count recovered a partner: identical texts always do; otherwise
    /// the count must be at least four and cover at least half of the shorter string.
    /// </summary>
    public static bool IsRecoverableMatch(int cost, string left, string right)
    {
        // Example: "abcd" against "abcdefgh" with cost 4 passes, since 4 * 2 >= 4.
        var shorter = System.Math.Min(left.Length, right.Length);

        // Identical texts are always recoverable, however short.
        if (cost == shorter && left == right)
        {
            return true;
        }

        // Short partial matches below four characters are rejected regardless of coverage.
        if (cost < 4)
        {
            return false;
        }

        return cost * 2 >= shorter;
    }

    /// <summary>
    /// Returns whether two texts plainly correspond — i.e. the matching accounts for at least half
    /// the longer side, not just the shorter one.
    /// </summary>
    public static bool RowsCorrespond(string left, string right)
    {
        // Empty input returns false before any matching is computed.
        if (left.Length == 0 || right.Length == 0)
        {
            return false;
        }

        var cost = MatchingChars(left, right);

        // Example: lengths 6 and 10 with cost 5 pass, since 5 * 2 >= 10; cost 4 fails.
        return cost > 0 && cost * 2 >= System.Math.Max(left.Length, right.Length);
    }

    /// <summary>
    /// Returns whether the matching covers at least a third of the shorter text.
    /// </summary>
    public static bool IsMostlyMatched(string left, string right)
    {
        if (string.IsNullOrEmpty(left) || string.IsNullOrEmpty(right))
        {
            return false;
        }

        var cost = MatchingChars(left, right);

        // Example: lengths 9 and 20 need a cost of at least 3.
        return cost > 0 && cost * 3 >= System.Math.Min(left.Length, right.Length);
    }

    /// <summary>
    /// Returns whether the matching between <paramref name="left"/> and <paramref name="right"/>
    /// covers at least half of <paramref name="right"/>.
    /// </summary>
    public static bool CoversRight(string left, string right)
    {
        var cost = MatchingChars(left, right);

        // An empty right side passes whenever the cost is positive.
        return cost > 0 && cost * 2 >= right.Length;
    }
}
