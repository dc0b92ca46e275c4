/*
 * General row alignment. Each row becomes a key string made of up to 20 aligned column values,
 * each followed by a '⌑' separator and cut to a length budget that shrinks as the row count grows.
 * StringDiffMatching pairs left and right keys. Weak pairs are dropped by a length-based filter,
 * and any remaining matches are passed to AddZeroCostEdgesBetweenMatches. The result is converted
 * through ListAligner.MatchesToAlignment into MaybePair items covering both sheets' rows.
 */
#nullable enable
using Aspose.Cells;
using Lornetec.Utilities.NetStandard.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Xlsx.Redline.Extensions;

namespace Lornetec.Xlsx.Redline.Comparison;

internal static class RowAligner
{
    public static IEnumerable<MaybePair> AlignRows(
        Worksheet left,
        Worksheet right,
        IReadOnlyList<MaybePair> colAlignments)
    {
        int totalLeftRows = left.Cells.MaxDataRow + 1;
        int totalRightRows = right.Cells.MaxDataRow + 1;

        int rowValuesLen = GetRowValuesLen(totalLeftRows, totalRightRows);

        List<Pair> lookupColumns = GetLookupColumns(left, right, colAlignments);

        int[] leftLookupColumns = lookupColumns
            .Select(p => p.Left)
            .ToArray();

        int[] rightLookupColumns = lookupColumns
            .Select(p => p.Right)
            .ToArray();

        var leftKeys = Enumerable.Range(0, totalLeftRows)
            .Select(r => GetRowValueOrRange(left, r, leftLookupColumns, maxLen: rowValuesLen))
            .ToList();
        var rightKeys = Enumerable.Range(0, totalRightRows)
            .Select(r => GetRowValueOrRange(right, r, rightLookupColumns, maxLen: rowValuesLen))
            .ToList();

        // Example: keys of lengths 40 and 60 that share 12 characters. The 70% rule needs 28, so
        // it fails. The smallish threshold is max(10, 10) = 10, and 12 exceeds it, so the match is
        // kept.
        var rowMatches = StringDiffMatching
            .FindMaximalNonCrossingMatchingWithLowIndexBias(leftKeys, rightKeys, new[] { '⌑' }, 10)
            .Where(match =>
                {
                    // Keep complete overlaps (identical row keys)
                    bool completeMatch = match.MatchingTextLen == match.LeftTextLen
                        && match.MatchingTextLen == match.RightTextLen;
                    int shorterTextLen = Math.Min(match.LeftTextLen, match.RightTextLen);
                    // 70% threshold, ignored for very short matches
                    bool moreThan70PercentUpdate = match.MatchingTextLen >= 5
                        && match.MatchingTextLen >= 0.7 * shorterTextLen;
                    double smallishTextLenThreshold = Math.Max(10, 0.25 * shorterTextLen);
                    bool notSmallish = match.MatchingTextLen > smallishTextLenThreshold;

                    bool isMeaninfulEnoughRowAlignment = completeMatch
                        || moreThan70PercentUpdate
                        || notSmallish;
                    return isMeaninfulEnoughRowAlignment;
                })
            .ToList();

        // Skips reinforcement when the filter removed every match.
        IEnumerable<MatchingEdge> reinforcedMatching = !rowMatches.Any()
            ? rowMatches
            : StringDiffMatching.AddZeroCostEdgesBetweenMatches(rowMatches, leftKeys, rightKeys);

        // The row counts are passed along so the alignment can span every row of both sheets, not
        // only the matched ones.
        var matchAlignment = ListAligner
            .MatchesToAlignment(
                reinforcedMatching.Select(m => (m.LeftIndex, m.RightIndex)),
                totalLeftRows,
                totalRightRows);

        return matchAlignment
            .Select(pair => new MaybePair(pair.Left, pair.Right))
            .ToList();
    }

    /// <summary>
    /// Budget per key: 1e6 / (n·ln n), where n is one more than the larger row count, clipped into
    /// 40..500. For 1000 rows this gives n = 1001 and about 1e6/6916 ≈ 144 characters. For 10 rows
    /// it is 500, and for 100000 rows it is 40.
    /// </summary>
    private static int GetRowValuesLen(int totalLeftRows, int totalRightRows)
    {
        int total = Math.Max(totalLeftRows, totalRightRows) + 1;
        // Condition complexity is n * log(n)
        double denominator = total * Math.Log(total);
        int rowValuesLen = (int)(1e6 / denominator).ClipBetween(40, 500);
        return rowValuesLen;
    }

    /// <summary>
    /// Returns up to 20 column pairs aligned on both sides, in the order given by colAlignments.
    /// </summary>
    private static List<Pair> GetLookupColumns(
        Worksheet left, 
        Worksheet right, 
        IReadOnlyList<MaybePair> colAlignments)
    {
        const int MaxSampledColumns = 20;

        // Assumes that the strongest matching columns are sorted to the beginning!
        List<Pair> lookupColumns = colAlignments
            .Where(pair => pair is { Left: not null, Right: not null })
            .Select(pair => new Pair(pair.Left!.Value, pair.Right!.Value))
            .Take(MaxSampledColumns)
            .ToList();
        if (lookupColumns.Any())
        {
            return lookupColumns;
        }

        // Fallback: use the leading common columns for both sheets
        int commonDataColumns = Math
            .Min(left.Cells.MaxDataColumn, right.Cells.MaxDataColumn) + 1;

        // Used only when no column is aligned on both sides. It pairs each column index with
        // itself, up to the smaller sheet's last data column and at most 20.
        return Enumerable.Range(0, Math.Min(MaxSampledColumns, commonDataColumns))
            .Select(i => new Pair(i, i))
            .ToList();
    }

    /// <summary>
    /// Concatenates cell values, each followed by '⌑', and stops once the length budget is reached.
    /// Example: with maxLen 40 and 30-character values, the first two values give length 62 and the
    /// key is cut to 40 characters, which splits the second value.
    /// </summary>
    private static string GetRowValueOrRange
        (Worksheet sheet, int row, IEnumerable<int> columns, int maxLen)
    {
        var builder = new System.Text.StringBuilder();

        foreach (int col in columns)
        {
            // The length is checked before each append, so at most one value past the budget is
            // read before truncation.
            if (builder.Length >= maxLen)
                return builder.ToString(0, maxLen);

            string value = sheet.Cells[row, col]
                .ToAlignableValue();

            builder.Append(value);
            builder.Append('⌑');
        }

        // Final cut for when the loop ends before reaching the budget check; shorter keys are
        // returned whole.
        return builder.ToString(0, Math.Min(builder.Length, maxLen));
    }
}
