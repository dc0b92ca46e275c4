/*
 * Computes per-grid-column preferred width fractions for an autofit table from authored cell
 * widths and from row WidthBefore/WidthAfter phantom widths, and adds predicates that compare grid
 * width sums with a target. Single-column sources go straight into their column, keeping the
 * largest value. Multi-column sources are collected first and then applied from narrowest span to
 * widest, raising the spanned columns by proportional waterfilling weighted by grid widths. When
 * phantom widths exist, a first pass without them supplies weights for a PhantomSpanBudget, and a
 * second pass clamps each phantom width against that budget.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Resolves per-column preferred fractions (percentages of the table block) before
/// <see cref="AutofitColumnDistributor"/> applies waterfilling. Includes OOXML
/// WidthBefore/WidthAfter phantom-cell budgets.
/// </summary>
internal static class AutofitPreferredWidthResolver
{
    /// <summary>
    /// Per-grid-column fractions from authored cell preferred widths (Pct and Dxa).
    /// Merged cells contribute to every spanned column; other columns stay null.
    /// </summary>
    public static double?[] ResolveColumnPreferredWidths(
        TableModel table,
        TableGridIndex grid,
        TableWidthValue effectiveWidth,
        double pctBaseWidth,
        int columnCount)
    {
        // Without phantom widths, one pass is enough and no budget is handed to Clamp.
        if (!PhantomSpanBudget.HasPhantomWidth(table, grid))
            return ResolveColumnPreferredWidthsInternal(table, grid, effectiveWidth, pctBaseWidth, columnCount, null, allowPhantom: true);

        // This pass leaves out phantom before/after widths, so the budget's weights come only from
        // real cells and the grid.
        var preliminary = ResolveColumnPreferredWidthsInternal(
            table, grid, effectiveWidth, pctBaseWidth, columnCount, null, allowPhantom: false);
        // Columns that no cell fills get their grid weight here, so the budget sees a weight for
        // every column.
        var budget = PhantomSpanBudget.For(
            table,
            effectiveWidth,
            pctBaseWidth,
            ResolveGridWeightFractions(table, preliminary),
            allowGridFallback: true);

        // Everything is resolved again from scratch, this time with phantom spans clamped to the
        // budget.
        return ResolveColumnPreferredWidthsInternal(
            table, grid, effectiveWidth, pctBaseWidth, columnCount, budget, allowPhantom: true);
    }

    private static double?[] ResolveColumnPreferredWidthsInternal(
        TableModel table,
        TableGridIndex grid,
        TableWidthValue effectiveWidth,
        double pctBaseWidth,
        int columnCount,
        PhantomSpanBudget? phantomBudget,
        bool allowPhantom)
    {
        var result = new double?[columnCount];
        // tableTarget is null when the table width cannot be resolved. Resolvers receive that
        // null, and any null width they return is skipped further down.
        var tableTarget = TableWidthValueResolver.TryResolveTableTarget(
            effectiveWidth,
            pctBaseWidth,
            out var targetWidth)
            ? targetWidth
            : null;

        for (var rowIndex = 0; rowIndex < grid.Rows.Count; rowIndex++)
        {
            var row = grid.Rows[rowIndex];

            // A phantom spanning only column 0 is treated like a single-span cell and merged
            // directly.
            if (allowPhantom && row.GridBefore == 1
                && table.Rows[rowIndex].Properties.WidthBefore is { } widthBefore)
            {
                var before = TableWidthValueResolver.ResolveWidthBefore(
                    widthBefore,
                    tableTarget);
                MaxAssign(result, 0, PhantomSpanBudget.Clamp(before, phantomBudget, 0, 1));
            }

            if (allowPhantom && row.GridAfter == 1
                && table.Rows[rowIndex].Properties.WidthAfter is { } widthAfter)
            {
                var after = TableWidthValueResolver.ResolveWidthAfter(
                    widthAfter,
                    tableTarget);
                // row.AfterStart is the first column covered by the trailing phantom, and a
                // single-column phantom writes only that column.
                MaxAssign(result, row.AfterStart, PhantomSpanBudget.Clamp(after, phantomBudget, row.AfterStart, 1));
            }

            foreach (var cell in row.Cells)
            {
                // Spanning cells are deferred to the second loop, so their width is spread only
                // after the single-column floors are known.
                if (cell.IsHorizontalMergeContinuation || cell.Span != 1)
                    continue;

                var w = TableWidthValueResolver.ResolveCellWidth(
                    cell.Cell.Properties.PreferredWidth,
                    tableTarget);
                // Values from different rows combine by maximum. For example, 0.2 in one row and
                // 0.3 in another leave the column at 0.3.
                MaxAssign(result, cell.Start, w);
            }
        }

        // Holds each multi-column source as (first column, column count, resolved width). A null
        // width is later ignored.
        var rowSpanConstraints = new List<(int start, int span, double? width)>();
        for (var rowIndex = 0; rowIndex < grid.Rows.Count; rowIndex++)
        {
            var row = grid.Rows[rowIndex];
            if (allowPhantom && row.GridBefore > 1
                && table.Rows[rowIndex].Properties.WidthBefore is { } widthBefore)
            {
                var before = TableWidthValueResolver.ResolveWidthBefore(
                    widthBefore,
                    tableTarget);
                rowSpanConstraints.Add((0, row.GridBefore, PhantomSpanBudget.Clamp(before, phantomBudget, 0, row.GridBefore)));
            }

            if (allowPhantom && row.GridAfter > 1
                && table.Rows[rowIndex].Properties.WidthAfter is { } widthAfter)
            {
                var after = TableWidthValueResolver.ResolveWidthAfter(
                    widthAfter,
                    tableTarget);
                rowSpanConstraints.Add((row.AfterStart, row.GridAfter,
                    PhantomSpanBudget.Clamp(after, phantomBudget, row.AfterStart, row.GridAfter)));
            }

            foreach (var cell in row.Cells)
            {
                if (cell.IsHorizontalMergeContinuation || cell.Span <= 1)
                    continue;

                var w = TableWidthValueResolver.ResolveCellWidth(
                    cell.Cell.Properties.PreferredWidth,
                    tableTarget);
                rowSpanConstraints.Add((cell.Start, cell.Span, w));
            }
        }

        // OrderBy is stable, so spans of equal size keep row order. Narrower spans run first so
        // that wider spans treat their results as floors.
        foreach (var (start, span, width) in rowSpanConstraints.OrderBy(s => s.span))
            ExpandForSpanConstraint(result, table.Grid.ColumnWidths, start, span, width);

        return result;
    }

    private static double[] ResolveGridWeightFractions(TableModel table, double?[] preliminary)
    {
        // Uses the preliminary fraction where one was resolved and the grid weight otherwise,
        // giving a full weight vector for the budget.
        var weights = new double[preliminary.Length];
        for (var i = 0; i < weights.Length; i++)
        {
            weights[i] = preliminary[i] is { } fraction
                ? fraction
                : AutofitColumnDistributor.GridWeight(table.Grid.ColumnWidths, i);
        }
        return weights;
    }

    private static void MaxAssign(double?[] arr, int column, double? value)
    {
        // Null values and out-of-range columns are ignored. An unset column counts as 0, so the
        // first value always lands.
        if (value is null || column < 0 || column >= arr.Length)
            return;
        arr[column] = Math.Max(arr[column] ?? 0, value.Value);
    }

    private static void ExpandForSpanConstraint(
        double?[] eff,
        IReadOnlyList<double> gridWidths,
        int start,
        int span,
        double? width)
    {
        if (width is null || span <= 0)
            return;

        // The span is clipped to the array. A start at or past the end leaves nothing to expand.
        var end = Math.Min(start + span, eff.Length);
        if (end <= start)
            return;

        var n = end - start;
        var weights = new double[n];
        var preferredFractions = new double[n];
        var hasGridWeight = false;
        for (var i = 0; i < n; i++)
        {
            var col = start + i;
            var weight = AutofitColumnDistributor.GridWeight(gridWidths, col);
            weights[i] = weight;
            hasGridWeight |= weight > 0;
            // The current column values become floors for the waterfill. Unset columns count as 0.
            preferredFractions[i] = eff[col] ?? 0;
        }

        // When every spanned grid width weighs 0, equal weights are used so the span still
        // divides.
        if (!hasGridWeight)
            Array.Fill(weights, 1.0);

        // Spreads width.Value over the spanned columns in proportion to the weights, respecting
        // the preferred floors.
        var result = AutofitColumnDistributor.WaterfillProportional(
            weights,
            preferredFractions,
            width.Value);
        for (var i = 0; i < n; i++)
        {
            var col = start + i;
            // Columns are only raised, never lowered. A column at 0.4 stays 0.4 even if the
            // waterfill gives it 0.3.
            if (result[i] > (eff[col] ?? 0))
                eff[col] = result[i];
        }
    }

    /// <summary>
    /// Per-grid-column fractions from authored Pct preferred widths of single-span cells.
    /// Other columns stay null.
    /// </summary>
    public static double?[]? ResolveColumnPctFractions(TableGridIndex grid, int columnCount)
    {
        // Stays null until a qualifying Pct cell is found, so callers can tell when no column has
        // an authored percentage.
        double?[]? result = null;

        foreach (var row in grid.Rows)
        {
            foreach (var cell in row.Cells)
            {
                if (cell.IsHorizontalMergeContinuation || cell.Span != 1)
                    continue;

                var width = cell.Cell.Properties.PreferredWidth;
                if (width is null || width.Value.Type != TableWidthType.Pct || width.Value.Value <= 0)
                    continue;

                // A Pct value of 25 becomes 0.25. Among single-span cells sharing a column, the
                // larger fraction wins.
                var fraction = width.Value.Value / 100d;
                if (cell.Start < 0 || cell.Start >= columnCount)
                    continue;

                result ??= new double?[columnCount];
                result[cell.Start] = Math.Max(result[cell.Start] ?? 0, fraction);
            }
        }

        return result;
    }

    /// <summary>
    /// Pct fractions only when authored preferences sum beyond the block width.
    /// </summary>
    public static double?[]? ResolveOversubscribedPctFractions(TableGridIndex grid, int columnCount)
    {
        var preferred = ResolveColumnPctFractions(grid, columnCount);
        if (preferred is null)
            return null;

        var sum = 0.0;
        foreach (var raw in preferred)
        {
            // If any column lacks a Pct fraction, null is returned, so only fully covered grids
            // qualify.
            if (raw is not { } fraction)
                return null;
            sum += fraction;
        }

        // The 0.005 slack absorbs rounding. Fractions 0.5 and 0.505 sum to 1.005 and give null,
        // while 0.5 and 0.51 return the fractions.
        return sum > 1.005 ? preferred : null;
    }

    public static bool GridSumNearTarget(IReadOnlyList<double> gridWidths, double target)
    {
        // A non-positive target can never be near.
        if (target <= 0)
            return false;

        var gridSum = AutofitColumnDistributor.GridSum(gridWidths);
        // The grid sum must be within 10% of the target. For a target of 1000, sums from 900 to
        // 1100 pass.
        return gridSum > 0 && Math.Abs(gridSum - target) <= target * 0.1;
    }

    /// <summary>Grid widths that already fit a resolved table width — use as a waterfilling floor.</summary>
    public static bool GridSumFitsWithinResolvedWidth(
        IReadOnlyList<double> gridWidths,
        double width)
    {
        var gridSum = AutofitColumnDistributor.GridSum(gridWidths);
        // There is 0.5 of slack. With a width of 1000, a grid sum of 1000.5 fits and 1000.6 does
        // not. An empty or zero grid never fits.
        return gridSum > 0 && gridSum <= width + 0.5;
    }

    /// <summary>Grid widths that exceed a resolved table width — compress only on Dxa overshoot.</summary>
    public static bool GridSumExceedsWidth(
        IReadOnlyList<double> gridWidths,
        double width)
    {
        var gridSum = AutofitColumnDistributor.GridSum(gridWidths);
        // Uses the same 0.5 slack as the fits check, so for a positive grid sum exactly one of the
        // two predicates holds.
        return gridSum > 0 && gridSum > width + 0.5;
    }
}
