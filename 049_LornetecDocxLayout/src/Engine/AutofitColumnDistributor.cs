/*
 * Computes column widths for autofit tables. ChooseAutofitWidth picks an overall table width from
 * an optional target, the summed minimum and maximum content widths and the available width;
 * DistributeAutofitWidth then splits a width across columns, and the other Distribute methods
 * handle grid-proportional, percent-pinned and left-to-right percent layouts.
 * WaterfillProportional is the shared core of the grid and percent paths: it splits a total by
 * weight while keeping each column at or above a lower bound. DistributeIntrinsicDeficit and Widen
 * change the array they are given; the Distribute methods return new arrays.
 */
namespace Lornetec.Docx.Layout.Engine;

using System;
using System.Collections.Generic;
using System.Linq;

internal static class AutofitColumnDistributor
{
    public const double GridSumSlack = 0.5;

    /// <summary>
    /// An explicit target wins only for Dxa or Pct table widths. Otherwise the maximum content sum
    /// is used, capped at the available width. Example: available 400, minSum 150, maxSum 500 gives
    /// 400. Taking the larger of maxSum and minSum guards against a max sum below the min sum.
    /// </summary>
    public static double ChooseAutofitWidth(
        Model.TableWidthValue tableWidth,
        double availableWidth,
        double? target,
        double minSum,
        double maxSum,
        bool keepRawWidth)
    {
        if (target.HasValue
            && tableWidth.Type is Model.TableWidthType.Dxa or Model.TableWidthType.Pct)
        {
            return target.Value;
        }

        if (keepRawWidth)
        {
            return Math.Max(maxSum, minSum);
        }

        // When even the minimum content does not fit, the width is clamped to the available width
        // rather than grown to minSum. A negative available width yields 0.
        if (minSum > availableWidth)
        {
            return Math.Max(0, availableWidth);
        }

        return Math.Min(Math.Max(maxSum, minSum), Math.Max(0, availableWidth));
    }

    /// <summary>
    /// Tries each case in turn and uses the first that fits. If max content fits, it is used,
    /// widened only under an explicit target. If min content fits, it is interpolated toward max.
    /// Example: min {20,30}, max {60,140}, width 100 gives fraction (100-50)/150 = 1/3, so the
    /// widths are 33.33 and 66.67, summing to 100.
    /// </summary>
    public static double[] DistributeAutofitWidth(
        double[] minContent,
        double[] maxContent,
        double width,
        double availableWidth,
        bool explicitTarget,
        bool keepRawWidth)
    {
        double sumMin = minContent.Sum();
        double sumMax = maxContent.Sum();
        int n = minContent.Length;
        var result = new double[n];

        // Raw widths keep max content even when it exceeds width; Widen only adds space when width
        // is larger than sumMax.
        if (keepRawWidth)
        {
            Array.Copy(maxContent, result, maxContent.Length);
            if (explicitTarget)
            {
                Widen(result, width - sumMax);
            }

            return result;
        }

        if (sumMax <= width)
        {
            Array.Copy(maxContent, result, maxContent.Length);
            if (explicitTarget)
            {
                Widen(result, width - sumMax);
            }

            return result;
        }

        if (sumMin <= width)
        {
            double span = sumMax - sumMin;
            // A zero span means min equals max everywhere, so the fraction is forced to 0 instead
            // of dividing by zero.
            double fraction = span <= 0 ? 0 : (width - sumMin) / span;
            for (int i = 0; i < n; i++)
            {
                result[i] = minContent[i] + (maxContent[i] - minContent[i]) * fraction;
            }

            return result;
        }

        // Width is below the min sum, but the available width can hold it, so columns keep min
        // content and the result sums above width.
        if (sumMin <= availableWidth)
        {
            Array.Copy(minContent, result, minContent.Length);
            return result;
        }

        if (sumMin <= 0)
        {
            return result;
        }

        // Last resort: min content is shrunk uniformly to fit the available width, e.g. min
        // {100,300} with available 200 scales by 0.5 to 50 and 150.
        double scale = Math.Max(0, availableWidth) / sumMin;
        for (int i = 0; i < n; i++)
        {
            result[i] = minContent[i] * scale;
        }

        return result;
    }

    /// <summary>
    /// Weights come from the grid; missing or non-positive entries weigh 0, and an all-zero grid
    /// falls back to equal weights. The waterfill keeps every column at least at its min content.
    /// </summary>
    public static double[] DistributeGridProportional(
        double[] minContent,
        IReadOnlyList<double> gridWidths,
        double width)
    {
        int n = minContent.Length;
        var weights = new double[n];
        bool anyPositive = false;
        for (int i = 0; i < n; i++)
        {
            double w = GridWeight(gridWidths, i);
            weights[i] = w;
            anyPositive |= w > 0;
        }

        if (!anyPositive)
        {
            Array.Fill(weights, 1);
        }

        return WaterfillProportional(weights, minContent, Math.Max(0, width));
    }

    /// <summary>
    /// Returns true when every column's grid share of width is at least its min content, within
    /// 0.01. Example: grid {1,3}, width 200 gives ideals 50 and 150, so a first-column min of 60
    /// returns false. A non-positive grid sum returns false.
    /// </summary>
    public static bool GridProportionalSplitHoldsMinContent(
        IReadOnlyList<double> gridWidths,
        double[] minContent,
        double width)
    {
        double gridSum = GridSum(gridWidths);
        if (gridSum <= 0)
        {
            return false;
        }

        for (int i = 0; i < minContent.Length; i++)
        {
            double ideal = GridWeight(gridWidths, i) / gridSum * width;
            if (minContent[i] > ideal + 0.01)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Adds extra in proportion to the current widths, e.g. {40,60} plus 50 becomes {60,90}. An
    /// all-zero total splits extra evenly.
    /// </summary>
    private static void Widen(double[] widths, double extra)
    {
        if (extra <= 0 || widths.Length == 0)
        {
            return;
        }

        double total = widths.Sum();
        if (total <= 0)
        {
            double each = extra / widths.Length;
            for (int i = 0; i < widths.Length; i++)
            {
                widths[i] += each;
            }

            return;
        }

        for (int i = 0; i < widths.Length; i++)
        {
            widths[i] += extra * widths[i] / total;
        }
    }

    /// <summary>
    /// Percent columns take fraction × width but never less than their min content. The autofit
    /// columns solve for what is left with an explicit target, so they stretch to fill it. If the
    /// pinned columns already exceed width, the remainder is 0 and the autofit columns scale down
    /// to zero. pctFractions is indexed in step with minContent.
    /// </summary>
    public static double[] DistributeWithPinnedPctColumns(
        double[] minContent,
        double[] maxContent,
        double?[] pctFractions,
        double width)
    {
        int n = minContent.Length;
        var result = new double[n];
        var autofitIndices = new List<int>();
        double sumPinned = 0;

        for (int i = 0; i < n; i++)
        {
            if (pctFractions[i] is { } fraction)
            {
                result[i] = Math.Max(minContent[i], fraction * width);
                sumPinned += result[i];
            }
            else
            {
                autofitIndices.Add(i);
            }
        }

        if (autofitIndices.Count == 0)
        {
            return result;
        }

        double remaining = Math.Max(0, width - sumPinned);
        var autofitMin = new double[autofitIndices.Count];
        var autofitMax = new double[autofitIndices.Count];
        for (int k = 0; k < autofitIndices.Count; k++)
        {
            autofitMin[k] = minContent[autofitIndices[k]];
            autofitMax[k] = maxContent[autofitIndices[k]];
        }

        double[] subSolved = DistributeAutofitWidth(
            autofitMin,
            autofitMax,
            remaining,
            remaining,
            explicitTarget: true,
            keepRawWidth: false);
        for (int k = 0; k < autofitIndices.Count; k++)
        {
            result[autofitIndices[k]] = subSolved[k];
        }

        return result;
    }

    /// <summary>
    /// Autofit columns are held to min content first; percent columns then waterfill into what is
    /// left. Example: width 300, autofit mins {20,40}, one 0.5 column with min 10: remaining 240,
    /// the pinned column gets min(150,240) = 150, and the autofit columns share 150 by min ratio as
    /// 50 and 100.
    /// </summary>
    public static double[] DistributePctColumns(
        double[] minContent,
        double?[] pctFractions,
        double width)
    {
        int n = minContent.Length;
        var result = new double[n];

        double sumMin = 0;
        int autofitCount = 0;
        double sumPinned = 0;
        var fractions = new double[n];
        for (int i = 0; i < n; i++)
        {
            if (pctFractions[i] is { } fraction)
            {
                fractions[i] = Math.Max(fraction * width, minContent[i]);
                sumPinned += fractions[i];
            }
            else
            {
                sumMin += minContent[i];
                autofitCount++;
            }
        }

        // With only percent columns, the columns are rescaled to sum exactly to width: 0.5 and 0.7
        // of 100 become 41.67 and 58.33.
        if (autofitCount == 0)
        {
            double pctScale = sumPinned > 0 ? width / sumPinned : 0;
            for (int i = 0; i < n; i++)
            {
                result[i] = fractions[i] * pctScale;
            }

            return result;
        }

        double remaining = width - sumMin;
        // Autofit minimums alone use up the width, so every column is scaled by its min content to
        // fill width exactly.
        if (remaining <= 0)
        {
            double totalMin = minContent.Sum();
            double scale = totalMin > 0 ? width / totalMin : 0;
            for (int i = 0; i < n; i++)
            {
                result[i] = minContent[i] * scale;
            }

            return result;
        }

        var pinnedIndices = new List<int>();
        for (int i = 0; i < n; i++)
        {
            if (pctFractions[i] is not null)
            {
                pinnedIndices.Add(i);
            }
        }

        var weights = new double[pinnedIndices.Count];
        var lowerBounds = new double[pinnedIndices.Count];
        for (int k = 0; k < pinnedIndices.Count; k++)
        {
            weights[k] = fractions[pinnedIndices[k]];
            lowerBounds[k] = minContent[pinnedIndices[k]];
        }

        // Percent columns get no more than their own requested total and no more than the room
        // left after the autofit minimums.
        double[] solved = WaterfillProportional(weights, lowerBounds, Math.Min(sumPinned, remaining));
        double sumUsed = 0;
        for (int k = 0; k < pinnedIndices.Count; k++)
        {
            result[pinnedIndices[k]] = solved[k];
            sumUsed += solved[k];
        }

        // Autofit columns split everything the percent columns did not use in proportion to min
        // content, or equally when all of their mins are zero.
        double autofitExtra = Math.Max(0, width - sumUsed);
        for (int i = 0; i < n; i++)
        {
            if (pctFractions[i] is null)
            {
                double share = sumMin > 0 ? minContent[i] / sumMin : 1.0 / autofitCount;
                result[i] = autofitExtra * share;
            }
        }

        return result;
    }

    /// <summary>
    /// Walks left to right, giving each column its percent width capped so every column to its
    /// right can still reach its min content. No column goes below its own min. A column without a
    /// percent resolves to exactly its min content.
    /// </summary>
    public static double[] DistributePctSequential(
        double[] minContent,
        double?[] pctFractions,
        double width)
    {
        int n = minContent.Length;
        var result = new double[n];
        // suffixMinSum[i] holds the min-content sum of columns i through the end; the extra slot
        // at n stays 0 for the last column.
        var suffixMinSum = new double[n + 1];
        for (int i = n - 1; i >= 0; i--)
        {
            suffixMinSum[i] = suffixMinSum[i + 1] + minContent[i];
        }

        double usedSoFar = 0;
        for (int i = 0; i < n; i++)
        {
            double pctWidth = pctFractions[i].GetValueOrDefault() * width;
            double rightReserve = suffixMinSum[i + 1];
            double maxAllowed = width - usedSoFar - rightReserve;
            result[i] = Math.Max(minContent[i], Math.Min(pctWidth, maxAllowed));
            usedSoFar += result[i];
        }

        return result;
    }

    /// <summary>
    /// Each pass pins any column whose proportional share of the pool falls more than 0.01 below
    /// its lower bound. The pinned column takes its bound, and the pass repeats until nothing
    /// changes. Example: weights {1,1}, bounds {80,0}, total 100: pass one pins column 0 at 80;
    /// pass two gives column 1 the remaining 20. The result can sum above total when the bounds do.
    /// </summary>
    public static double[] WaterfillProportional(double[] weights, double[] lowerBounds, double total)
    {
        int n = weights.Length;
        var solution = new double[n];
        var pinned = new bool[n];

        bool changed;
        double weightSum;
        double pinnedSum;
        double pool;
        do
        {
            weightSum = 0;
            pinnedSum = 0;
            for (int i = 0; i < n; i++)
            {
                if (pinned[i])
                {
                    pinnedSum += lowerBounds[i];
                }
                else
                {
                    weightSum += weights[i];
                }
            }

            // When no weight remains unpinned, the remaining columns fall back to their lower
            // bounds, which also prevents division by zero.
            if (weightSum <= 0)
            {
                for (int i = 0; i < n; i++)
                {
                    if (!pinned[i])
                    {
                        solution[i] = lowerBounds[i];
                    }
                }

                return solution;
            }

            pool = total - pinnedSum;

            changed = false;
            for (int i = 0; i < n; i++)
            {
                // A whole pass is judged against the pool from its start; newly pinned columns
                // only shrink the pool on the next pass.
                if (!pinned[i] && pool * weights[i] / weightSum < lowerBounds[i] - 0.01)
                {
                    pinned[i] = true;
                    solution[i] = lowerBounds[i];
                    changed = true;
                }
            }
        }
        while (changed);

        for (int i = 0; i < n; i++)
        {
            if (!pinned[i])
            {
                solution[i] = pool * weights[i] / weightSum;
            }
        }

        return solution;
    }

    /// <summary>
    /// Grows columns [start,end) in place until their sum reaches required, with no change if it
    /// already does. The deficit goes to unpinned columns by width, or to all columns when there is
    /// no predicate or every column is pinned. Example: {10,30}, required 60 becomes {15,45}.
    /// </summary>
    public static void DistributeIntrinsicDeficit(
        double[] widths,
        int start,
        int end,
        double required,
        Func<int, bool>? pinned = null)
    {
        double sum = Sum(widths, start, end);
        double deficit = required - sum;
        if (deficit <= 0 || end <= start)
        {
            return;
        }

        bool anyUnpinned = false;
        double unpinnedSum = 0;
        int unpinnedCount = 0;
        if (pinned is not null)
        {
            for (int c = start; c < end; c++)
            {
                if (!pinned(c))
                {
                    anyUnpinned = true;
                    unpinnedSum += widths[c];
                    unpinnedCount++;
                }
            }
        }

        if (!anyUnpinned)
        {
            // With all widths zero, the denominator is the column count, so each column gets an
            // equal share.
            double denominator = sum > 0 ? sum : end - start;
            for (int c = start; c < end; c++)
            {
                double share = sum > 0 ? widths[c] / denominator : 1.0 / denominator;
                widths[c] += deficit * share;
            }

            return;
        }

        for (int c = start; c < end; c++)
        {
            if (pinned!(c))
            {
                continue;
            }

            // If the unpinned columns are all zero width, they split the deficit equally.
            double share = unpinnedSum > 0 ? widths[c] / unpinnedSum : 1.0 / unpinnedCount;
            widths[c] += deficit * share;
        }
    }

    /// <summary>
    /// Out-of-range or non-positive entries give 0, so a grid shorter than the column list does not
    /// throw.
    /// </summary>
    public static double GridWeight(IReadOnlyList<double> gridWidths, int column)
    {
        return column >= 0 && column < gridWidths.Count && gridWidths[column] > 0
            ? gridWidths[column]
            : 0;
    }

    /// <summary>
    /// Skips non-positive entries, matching GridWeight, so ratios of the two stay consistent.
    /// </summary>
    public static double GridSum(IReadOnlyList<double> gridWidths)
    {
        double sum = 0;
        foreach (double width in gridWidths)
        {
            if (width > 0)
            {
                sum += width;
            }
        }

        return sum;
    }

    private static double Sum(double[] values, int start, int end)
    {
        double total = 0;
        for (int i = start; i < end; i++)
        {
            total += values[i];
        }

        return total;
    }
}
