/*
 * Builds a row alignment quickly from a single key column. QuickRowKeySelector picks a pair of
 * aligned columns whose values act like row identifiers. PatienceDiff matches those values using
 * ordinal comparison, and FillSafeGaps adds more exact matches in the stretches between the
 * resulting anchors. The combined matches go to ListAligner.MatchesToAlignment together with both
 * sheets' row counts, and each result is wrapped as a MaybePair. If no column qualifies, or fewer
 * than two rows match, the method returns false with an empty alignment.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Cells;
using Lornetec.CDiff;
using Lornetec.Utilities.NetStandard.Algorithms;

namespace Lornetec.Xlsx.Redline.Comparison;

internal static class QuickRowAligner
{
    public static bool TryAlignRows(
        Worksheet left,
        Worksheet right,
        IReadOnlyList<MaybePair> colAlignments,
        out IReadOnlyList<MaybePair> rowAlignments)
    {
        if (!QuickRowKeySelector.TrySelect(left, right, colAlignments, out QuickRowKeyColumn? keyColumn))
        {
            rowAlignments = Array.Empty<MaybePair>();
            return false;
        }

        List<PatienceMatch> resolvedMatches = ResolveKeyColumnMatches(keyColumn.Value);
        // Zero or one matched row counts as failure, so sheets that share almost no key values get
        // no alignment from this path.
        if (resolvedMatches.Count < 2)
        {
            rowAlignments = Array.Empty<MaybePair>();
            return false;
        }

        // MaxDataRow is the index of the last row with data, so adding one gives a count that also
        // includes any blank rows above it.
        int totalLeftRows = left.Cells.MaxDataRow + 1;
        int totalRightRows = right.Cells.MaxDataRow + 1;
        rowAlignments = ListAligner.MatchesToAlignment(
                resolvedMatches.Select(match => (match.Left, match.Right)),
                totalLeftRows,
                totalRightRows)
            .Select(pair => new MaybePair(pair.Left, pair.Right))
            .ToList();

        return true;
    }

    private static List<PatienceMatch> ResolveKeyColumnMatches(QuickRowKeyColumn keyColumn)
    {
        List<PatienceMatch> matches = PatienceDiff
            .FindMatches(keyColumn.LeftValues, keyColumn.RightValues, StringComparer.Ordinal)
            .ToList();

        return FillSafeGaps(keyColumn.LeftValues, keyColumn.RightValues, matches);
    }

    /// <summary>
    /// Walks the patience matches in order. For each one it searches the half-open gap between the
    /// previous match and this one on both sides, and a final call covers the rows after the last
    /// match. This relies on the matches increasing on both sides; a gap whose end comes before its
    /// start simply runs no loop iterations.
    /// </summary>
    private static List<PatienceMatch> FillSafeGaps(
        IReadOnlyList<string> leftValues,
        IReadOnlyList<string> rightValues,
        IReadOnlyList<PatienceMatch> matches)
    {
        List<PatienceMatch> resolved = new List<PatienceMatch>();
        int leftStart = 0;
        int rightStart = 0;

        foreach (PatienceMatch match in matches)
        {
            FillKnownValueGaps(
                leftValues,
                leftStart,
                match.Left,
                rightValues,
                rightStart,
                match.Right,
                resolved);

            resolved.Add(match);
            // The next gap starts just past this anchor on both sides, so an anchored row is never
            // considered again.
            leftStart = match.Left + 1;
            rightStart = match.Right + 1;
        }

        FillKnownValueGaps(
            leftValues,
            leftStart,
            leftValues.Count,
            rightValues,
            rightStart,
            rightValues.Count,
            resolved);

        return resolved
            .OrderBy(match => match.Left)
            .ThenBy(match => match.Right)
            .ToList();
    }

    /// <summary>
    /// Greedy fill for one gap. For each non-empty left value, it takes the first ordinal-equal
    /// right value at or after the cursor. Example: left gap ["a","b"] and right gap ["b","a"]. "a"
    /// matches right index 1 and the cursor moves to 2, so "b" finds nothing and stays unmatched.
    /// </summary>
    private static void FillKnownValueGaps(
        IReadOnlyList<string> leftValues,
        int leftGapStart,
        int leftGapEnd,
        IReadOnlyList<string> rightValues,
        int rightGapStart,
        int rightGapEnd,
        ICollection<PatienceMatch> resolved)
    {
        int nextRightOpening = rightGapStart;
        for (int leftIndex = leftGapStart; leftIndex < leftGapEnd; leftIndex++)
        {
            string leftValue = leftValues[leftIndex];
            // Blank left cells never produce a match, so empty rows cannot pair up with each
            // other.
            if (string.IsNullOrEmpty(leftValue))
            {
                continue;
            }

            for (int rightIndex = nextRightOpening; rightIndex < rightGapEnd; rightIndex++)
            {
                if (StringComparer.Ordinal.Equals(leftValue, rightValues[rightIndex]))
                {
                    resolved.Add(new PatienceMatch(leftIndex, rightIndex));
                    // Advancing the cursor past the match keeps gap matches increasing on both
                    // sides, so they never cross each other or the surrounding anchors.
                    nextRightOpening = rightIndex + 1;
                    break;
                }
            }
        }
    }
}
