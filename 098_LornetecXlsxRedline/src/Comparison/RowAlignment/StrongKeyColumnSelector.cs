/*
 * Picks one pair of aligned columns whose values can act as a row key between two worksheets.
 * TrySelect scores every column pair that is present on both sides through CreateCandidate.
 * CreateCandidate reads each column from row 0 through its sheet's last data row as normalized
 * strings and counts the non-blank values. The score multiplies four ratios that each lie between
 * 0 and 1, so only nearly full, unique and shared columns pass. The chosen candidate keeps both
 * per-row value arrays, so callers can align rows without reading the cells again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Aspose.Cells;
using Lornetec.BipartiteMatching;
using Lornetec.Xlsx.Redline.Extensions;

namespace Lornetec.Xlsx.Redline.Comparison.RowAlignment;

internal static class StrongKeyColumnSelector
{
    /// <summary>
    /// The score is a product of four factors that are each at most 1, so reaching 0.95 needs every
    /// factor to be close to 1.
    /// </summary>
    private const double MinimumScore = 0.95;

    public static bool TrySelect(Worksheet left, Worksheet right, IReadOnlyList<MaybePair> colAlignments, [NotNullWhen(true)] out StrongKeyColumn? selectedColumn)
    {
        // Adding 1 turns the last data row index into the number of rows read, counting from row
        // 0.
        int leftCount = left.Cells.MaxDataRow + 1;
        int rightCount = right.Cells.MaxDataRow + 1;

        var candidates = colAlignments
            .Where(pair => pair.Left != null && pair.Right != null)
            .Select(pair => new Pair(pair.Left!.Value, pair.Right!.Value))
            .Select(columns => CreateCandidate(left, right, columns, leftCount, rightCount))
            .OrderByDescending(candidate => candidate.Score)
            .ThenBy(candidate => candidate.LeftColumn)
            .ToList();

        if (candidates.Count == 0)
        {
            selectedColumn = null;
            return false;
        }

        double bestScore = candidates[0].Score;
        if (bestScore < MinimumScore)
        {
            selectedColumn = null;
            return false;
        }

        // Any candidate within 0.01 of the best counts as a tie, and ties go to the lowest left
        // column: column 5 at 0.99 loses to column 2 at 0.985.
        selectedColumn = candidates
            .Where(candidate => bestScore - candidate.Score <= 0.01)
            .OrderBy(candidate => candidate.LeftColumn)
            .First();
        return true;
    }

    /// <summary>
    /// Example: left A, B, C, blank and right A, B, C, C give uniqueness min(3/3, 3/4) = 0.75,
    /// overlap 3/3 = 1, density min(3/4, 4/4) = 0.75 and occurrence overlap 3/3 = 1, so the score
    /// is 0.5625.
    /// </summary>
    private static StrongKeyColumn CreateCandidate(Worksheet sheet1, Worksheet sheet2, Pair columns, int leftCount, int rightCount)
    {
        var leftValues = GetNormalizedColumn(sheet1, columns.Left, leftCount);
        var rightValues = GetNormalizedColumn(sheet2, columns.Right, rightCount);

        var leftUniqueValues = GetUniqueCounts(leftValues);
        var rightUniqueValues = GetUniqueCounts(rightValues);

        var leftNonBlankTotal = leftUniqueValues.Values.Sum();
        var rightNonBlankTotal = rightUniqueValues.Values.Sum();

        var leftUniqueCount = leftUniqueValues.Count;
        var rightUniqueCount = rightUniqueValues.Count;
        var sharedValues = leftUniqueValues.Keys.Intersect(rightUniqueValues.Keys);
        var sharedValueCount = sharedValues.Count();
        // Each shared value adds its smaller occurrence count, so a value seen 2 times on the left
        // and 3 on the right adds 2.
        var sharedOccurrenceTotal = sharedValues.Sum(value => Math.Min(leftUniqueValues[value], rightUniqueValues[value]));

        var denominator = Math.Min(leftUniqueCount, rightUniqueCount);
        var occurrenceDenominator = Math.Min(leftNonBlankTotal, rightNonBlankTotal);

        var leftUniqueness = leftNonBlankTotal == 0 ? 0.0 : (double)leftUniqueCount / leftNonBlankTotal;
        var rightUniqueness = rightNonBlankTotal == 0 ? 0.0 : (double)rightUniqueCount / rightNonBlankTotal;
        var uniqueness = Math.Min(leftUniqueness, rightUniqueness);

        var overlap = denominator == 0 ? 0.0 : (double)sharedValueCount / denominator;

        // Max(1, …) keeps a zero row count from dividing by zero.
        var density = Math.Min(
            (double)leftNonBlankTotal / Math.Max(1, leftCount),
            (double)rightNonBlankTotal / Math.Max(1, rightCount));

        var occurrenceOverlap = occurrenceDenominator == 0 ? 0.0 : (double)sharedOccurrenceTotal / occurrenceDenominator;

        var score = uniqueness * overlap * density * occurrenceOverlap;

        return new StrongKeyColumn(columns.Left, columns.Right, leftValues, rightValues, score);
    }

    /// <summary>
    /// Null and empty strings are skipped, so blank cells never count as key values, and ordinal
    /// comparison makes matching exact and case-sensitive.
    /// </summary>
    private static Dictionary<string, int> GetUniqueCounts(IEnumerable<string> values)
    {
        var result = new Dictionary<string, int>(StringComparer.Ordinal);

        foreach (var value in values.Where(value => !string.IsNullOrEmpty(value)))
        {
            if (result.TryGetValue(value, out var count))
            {
                result[value] = count + 1;
            }
            else
            {
                result.Add(value, 1);
            }
        }

        return result;
    }

    /// <summary>
    /// Blank rows are kept, so each array index equals its row index.
    /// </summary>
    private static string[] GetNormalizedColumn(Worksheet worksheet, int column, int rowCount)
        => Enumerable.Range(0, rowCount)
            .Select(row => worksheet.Cells[row, column].ToAlignableValue())
            .ToArray();
}

internal readonly struct StrongKeyColumn
{
    public StrongKeyColumn(int leftColumn, int rightColumn, string[] leftValues, string[] rightValues, double score)
    {
        LeftColumn = leftColumn;
        RightColumn = rightColumn;
        LeftValues = leftValues;
        RightValues = rightValues;
        Score = score;
    }

    public int LeftColumn { get; }

    public int RightColumn { get; }

    public string[] LeftValues { get; }

    public string[] RightValues { get; }

    public double Score { get; }
}
