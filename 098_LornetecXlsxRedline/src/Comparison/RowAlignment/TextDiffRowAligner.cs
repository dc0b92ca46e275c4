using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aspose.Cells;
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xlsx.Redline.Extensions;

namespace Lornetec.Xlsx.Redline.Comparison.RowAlignment;

internal static class TextDiffRowAligner
{
    /// <summary>
    /// Separates cell values in the joined row text and is passed as the delimiter to the matcher.
    /// </summary>
    private const char MarkerChar = '⌑';

    /// <summary>
    /// Aligns rows of sheet1 and sheet2 based on text difference scores.
    /// </summary>
    /// <param name="left">Worksheet 1</param>
    /// <param name="right">Worksheet 2</param>
    /// <param name="colAlignments"> alignment results for columns, list of tuples containing indices. </param>
    public static IEnumerable<MaybePair> AlignRows(Worksheet left, Worksheet right, IReadOnlyList<MaybePair> colAlignments)
    {
        int leftRowCount = left.Cells.MaxDataRow + 1;
        int rightRowCount = right.Cells.MaxDataRow + 1;

        // Row text is capped so total work stays bounded as sheets grow.
        int maxLength = GetMaxRowTextLength(leftRowCount, rightRowCount);

        // Get sets of columns that are present in both documents for comparison
        // (in case we have different columns between docs)
        IReadOnlyList<Pair> comparableColumns = ComparableColumns.Get(left, right, colAlignments);

        var comparableLeftValues = comparableColumns.Select(pair => pair.Left).ToArray();
        // All rows share one cap, so row texts are truncated consistently on both sides.
        var uniquePrefixLength = maxLength;
        
        var sheet1Text = Enumerable.Range(0, leftRowCount)
            .Select(r => JoinRowText(left, r, comparableLeftValues, uniquePrefixLength));

        var comparableRightValues = comparableColumns.Select(pair => pair.Right).ToArray();

        var sheet2Text = Enumerable.Range(0, rightRowCount)
            .Select(r => JoinRowText(right, r, comparableRightValues, uniquePrefixLength));


        var sheet1List = sheet1Text.ToList();
        var sheet2List = sheet2Text.ToList();
        
        // Weak similarity edges are dropped before alignment so unrelated rows are reported as
        // insertions and deletions instead of edits.
        var matching = StringDiffMatching.FindMaximalNonCrossingMatchingWithLowIndexBias(sheet1List, sheet2List, sentinels: new[] { MarkerChar }, minWeightThreshold: 10).Where(IsGoodMatch).ToList();
        
        // Add zero-cost edges between matched pairs to capture pure moves
        var processedMatching = matching.Any() 
            ? StringDiffMatching.AddZeroCostEdgesBetweenMatches(matching, sheet1List, sheet2List)
            : matching;
        
        var mergedMatching = processedMatching.Select(m => (m.LeftIndex, m.RightIndex));

        // Rows left unmatched appear with only one side set.
        var result = ListAligner.MatchesToAlignment(mergedMatching, leftRowCount, rightRowCount)
            .Select(pair => new MaybePair(pair.Left, pair.Right));

        return result.ToList(); // ToList for materialization
    }

    /// <summary>
    /// Gets the maximum text length used per row, shrinking as the row count grows, between 40 and 500.
    /// </summary>
    private static int GetMaxRowTextLength(int leftRowCount, int rightRowCount)
    {
        // Adding 1 keeps Log above zero, so an empty sheet gives a finite scale: 1e6 / (1 * log 1)
        // would divide by zero.
        int rowCount = Math.Max(leftRowCount, rightRowCount) + 1;
        double scale = rowCount * Math.Log(rowCount);
        // E.g. 1000 rows: 1e6 / (1001 * ln 1001) is about 145; very small sheets hit 500, very
        // large ones 40.
        return (int)(1e6 / scale).ClipBetween(40d, 500d);
    }

    /// <summary>
    /// Determines if a matching edge is "good enough" to be kept.
    /// </summary>
    private static bool IsGoodMatch(MatchingEdge matchingEdge)
    {
        // Keep exact matches (row was unchanged).
        if (matchingEdge.MatchingTextLen == matchingEdge.LeftTextLen && matchingEdge.MatchingTextLen == matchingEdge.RightTextLen)
            return true;

        // Keep if matching is at least 5 characters and ≥ 70% of the smaller row's text
        int minText = Math.Min(matchingEdge.LeftTextLen, matchingEdge.RightTextLen);
        if (matchingEdge.MatchingTextLen >= 5 && matchingEdge.MatchingTextLen >= 0.7 * minText)
        {
            return true;
        }

        // Otherwise keep matches longer than both 10 characters and 25% of the smaller row
        const double absoluteMinMatchingLength = 10; // (e.g. matching = 'Fees:\n$40' has length 9)
        // For a 100-character row, 25% is 25, so the match must exceed 25 characters.
        var relativeMinMatchingLength = Math.Max(absoluteMinMatchingLength, 0.25 * minText);
        return matchingEdge.MatchingTextLen > relativeMinMatchingLength;
    }

    /// <summary>
    /// Joins values from the given columns of a worksheet row together with a
    /// delimiter into a single text string of at most <paramref name="maxLength"/> characters.
    /// </summary>
    private static string JoinRowText(Worksheet worksheet, int row, IEnumerable<int> columns, int maxLength)
    {
        var sb = new StringBuilder();
        foreach (var column in columns)
        {
            // Stops reading further columns once the cap is reached, trimming overshoot from the
            // last value.
            if (sb.Length >= maxLength)
            {
                return sb.ToString(0, maxLength);
            }

            // Formula masking is applied only to the first two columns.
            var preferFormula = column < 2;
            var value = worksheet.Cells[row, column].ToAlignableValue();
            sb.Append(value);
            sb.Append(MarkerChar);
        }

        // A trailing marker follows the last value unless truncated away.
        return sb.ToString(0, Math.Min(sb.Length, maxLength));
    }
}
