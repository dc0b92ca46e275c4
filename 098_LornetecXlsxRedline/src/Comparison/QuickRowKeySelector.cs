/*
 * Chooses the column pair that best serves as a row key. Every column pair aligned on both sides
 * becomes a candidate: all its row values are read and scored on uniqueness, shared values and
 * coverage. A column is accepted only if the top score reaches 0.95. Among candidates within 0.01
 * of that score, the one with the smallest left column index wins. The selected QuickRowKeyColumn
 * carries the per-row values that the aligner then matches.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Aspose.Cells;
using Lornetec.Xlsx.Redline.Extensions;

namespace Lornetec.Xlsx.Redline.Comparison;

internal static class QuickRowKeySelector
{
    public static bool TrySelect(
        Worksheet left,
        Worksheet right,
        IReadOnlyList<MaybePair> colAlignments,
        [NotNullWhen(true)] out QuickRowKeyColumn? selectedColumn)
    {
        // The score multiplies four ratios, each between 0 and 1, so reaching 0.95 requires every
        // one of them to be at least 0.95.
        const double acceptanceScore = 0.95;
        const double tiedScoreTolerance = 0.01;

        int totalLeftRows = left.Cells.MaxDataRow + 1;
        int totalRightRows = right.Cells.MaxDataRow + 1;

        // Sorting by descending score puts the best score at index 0, which the checks below
        // depend on.
        var candidates = colAlignments
            .Where(pair => pair is { Left: not null, Right: not null })
            .Select(pair => new Pair(pair.Left!.Value, pair.Right!.Value))
            .Select(columns => CreateCandidate(
                left,
                right,
                columns,
                totalLeftRows,
                totalRightRows))
            .OrderByDescending(candidate => candidate.Score)
            .ThenBy(candidate => candidate.LeftColumn)
            .ToList();

        // Reached when no column is aligned on both sides.
        if (!candidates.Any())
        {
            selectedColumn = null;
            return false;
        }

        double bestScore = candidates[0].Score;
        if (bestScore < acceptanceScore)
        {
            selectedColumn = null;
            return false;
        }

        // Near-ties within 0.01 are resolved in favour of the leftmost left column rather than the
        // tiny score difference.
        selectedColumn = candidates
            .Where(candidate => bestScore - candidate.Score <= tiedScoreTolerance)
            .OrderBy(candidate => candidate.LeftColumn)
            .First();
        return true;
    }

    /// <summary>
    /// Example: left values ["1","2","3",""] and right values ["1","2","4","4"]. Uniqueness is
    /// min(3/3, 3/4) = 0.75. Distinct overlap is 2/min(3,3) ≈ 0.667. Coverage is min(3/4, 4/4) =
    /// 0.75. Use overlap is 2/min(3,4) ≈ 0.667. The score is about 0.25, so this column is
    /// rejected.
    /// </summary>
    private static QuickRowKeyColumn CreateCandidate(
        Worksheet left,
        Worksheet right,
        Pair columns,
        int totalLeftRows,
        int totalRightRows)
    {
        string[] leftValues = ReadColumnValues(left, columns.Left, totalLeftRows);
        string[] rightValues = ReadColumnValues(right, columns.Right, totalRightRows);

        Dictionary<string, int> leftCounts = CountNonEmptyValues(leftValues);
        Dictionary<string, int> rightCounts = CountNonEmptyValues(rightValues);

        int totalLeftValues = leftCounts.Values.Sum();
        int totalRightValues = rightCounts.Values.Sum();
        int distinctLeftValues = leftCounts.Count;
        int distinctRightValues = rightCounts.Count;

        int commonDistinctValues = leftCounts.Keys.Intersect(rightCounts.Keys).Count();
        // For each shared value, only as many occurrences as the rarer side has can pair up, so
        // repeats on one side alone add nothing.
        int commonUses = leftCounts.Keys
            .Intersect(rightCounts.Keys)
            .Sum(value => Math.Min(leftCounts[value], rightCounts[value]));
        int commonDistinctCapacity = Math.Min(distinctLeftValues, distinctRightValues);
        int commonUseCapacity = Math.Min(totalLeftValues, totalRightValues);

        double leftDistinctRatio = totalLeftValues == 0
            ? 0
            : (double)distinctLeftValues / totalLeftValues;
        double rightDistinctRatio = totalRightValues == 0
            ? 0
            : (double)distinctRightValues / totalRightValues;
        double minUniqueness = Math.Min(leftDistinctRatio, rightDistinctRatio);

        double distinctOverlap = commonDistinctCapacity == 0
            ? 0
            : (double)commonDistinctValues / commonDistinctCapacity;
        // This is the share of rows holding a non-empty value. Math.Max avoids division by zero,
        // so a sheet with no rows gets coverage 0 and the candidate scores 0.
        double coverage = Math.Min(
            totalLeftValues / (double)Math.Max(1, totalLeftRows),
            totalRightValues / (double)Math.Max(1, totalRightRows));
        double overlap = commonUseCapacity == 0
            ? 0
            : (double)commonUses / commonUseCapacity;

        double score = minUniqueness * distinctOverlap * coverage * overlap;

        return new QuickRowKeyColumn(
            columns.Left,
            columns.Right,
            leftValues,
            rightValues,
            score,
            minUniqueness,
            distinctOverlap,
            coverage,
            commonDistinctValues);
    }

    /// <summary>
    /// Ordinal counts of each value, with null and empty strings left out so blank cells neither
    /// count as values nor as duplicates.
    /// </summary>
    private static Dictionary<string, int> CountNonEmptyValues(IEnumerable<string> values)
    {
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);

        foreach (string value in values.Where(value => !string.IsNullOrEmpty(value)))
        {
            if (counts.TryGetValue(value, out int count))
            {
                counts[value] = count + 1;
            }
            else
            {
                counts.Add(value, 1);
            }
        }

        return counts;
    }

    /// <summary>
    /// Returns one string per row, empty cells included, so each array index equals the sheet row
    /// index that the aligner reports.
    /// </summary>
    private static string[] ReadColumnValues(Worksheet sheet, int column, int totalRows)
    {
        return Enumerable.Range(0, totalRows)
            .Select(row => sheet.Cells[row, column].ToAlignableValue())
            .ToArray();
    }
}

/// <summary>
/// Holds a candidate key column: its left and right indices, the per-row value arrays later fed to
/// PatienceDiff, the combined score and the factors used to compute it.
/// </summary>
internal readonly struct QuickRowKeyColumn
{
    public int LeftColumn { get; }
    public int RightColumn { get; }
    public string[] LeftValues { get; }
    public string[] RightValues { get; }
    public double Score { get; }
    public double MinUniqueness { get; }
    public double DistinctOverlap { get; }
    public double Coverage { get; }
    public int CommonDistinctValues { get; }

    public QuickRowKeyColumn(
        int leftColumn,
        int rightColumn,
        string[] leftValues,
        string[] rightValues,
        double score,
        double minUniqueness,
        double distinctOverlap,
        double coverage,
        int commonDistinctValues)
    {
        LeftColumn = leftColumn;
        RightColumn = rightColumn;
        LeftValues = leftValues;
        RightValues = rightValues;
        Score = score;
        MinUniqueness = minUniqueness;
        DistinctOverlap = distinctOverlap;
        Coverage = coverage;
        CommonDistinctValues = commonDistinctValues;
    }
}
