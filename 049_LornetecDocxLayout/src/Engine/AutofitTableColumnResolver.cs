/*
 * Works out the column widths of an AutoFit table. It also measures the minimum and maximum
 * content widths of cells and nested tables, which that width calculation needs. Resolve first
 * derives the table target, the column preferred widths and several mode flags. It may then return
 * an overband distribution of the column minima. Otherwise it builds per-column minima and maxima
 * through ResolveColumnMinimumAndMaximum, chooses a table width and applies one distribution
 * strategy in a fixed priority order. Raw column content comes from TableColumnContent through the
 * context's TableColumnContent cache. That builder measures cells with MeasureIntrinsic, which
 * recurses into nested tables through MeasureTableIntrinsic and back into
 * ResolveColumnMinimumAndMaximum.
 */
namespace Lornetec.Docx.Layout.Engine;

using System.Linq;
using Lornetec.Docx.Layout.Model;

/// <summary>
/// Resolves the per-column widths of AutoFit tables (ECMA-376 §17.18.87
/// <c>ST_TblLayoutType autofit</c>, §17.4.81 <c>tblW</c>, §17.7.2 Table Grid)
/// and measures the intrinsic minimum/maximum content widths of table cells
/// and nested tables that the resolution reads.
/// </summary>
internal static class AutofitTableColumnResolver
{
    /// <summary>
    /// Resolves the per-column widths a table grid should use, choosing
    /// between the overband demand allocation, percent-column allocations,
    /// a grid-proportional split and the plain AutoFit distribution.
    /// </summary>
    /// <param name="pctBaseWidth">
    /// The content width a <c>%</c>-width <c>tblW</c> resolves against — a
    /// nested table inside a cell passes the cell's text-area width, top-level
    /// tables pass the page content width, and an infinite value means the
    /// base is unbounded.
    /// </param>
    public static ResolvedTableColumns Resolve(
        TableModel table,
        TableGridIndex grid,
        double availableWidth,
        LayoutContext ctx,
        double pctBaseWidth)
    {
        var columnCount = grid.ColumnCount;
        // A grid with no columns returns an empty width list with total 0 before any table width
        // or preferred width is resolved.
        if (columnCount == 0)
        {
            return new ResolvedTableColumns([], 0);
        }

        var effectiveTableWidth = OverbandAutofit.EffectiveWidth(table);
        // The boolean result and the nullable target are tested separately below, so keep both
        // when changing this call.
        var hasResolvedTableTarget = TableWidthValueResolver
            .TryResolveTableTarget(effectiveTableWidth, pctBaseWidth, out var resolvedTableTarget);
        var columnPreferredWidths = AutofitPreferredWidthResolver.ResolveColumnPreferredWidths(
            table, grid, effectiveTableWidth, pctBaseWidth, columnCount);
        // The legacy growth ladder needs all of these: no resolved table target, the
        // LegacyAutoCompressedGrid flag, a finite available width, a grid sum that exceeds it, and
        // grid proportions within 3% of the preferred-width proportions.
        var useLegacyGrowthLadder = !resolvedTableTarget.HasValue
                                    && ctx.Compatibility.LegacyAutoCompressedGrid
                                    && double.IsFinite(availableWidth)
                                    && AutofitPreferredWidthResolver.GridSumExceedsWidth(
                                        table.Grid.ColumnWidths, availableWidth)
                                    && GridWidthsMatchPreferred(table.Grid.ColumnWidths, columnPreferredWidths);
        // Legacy growth is allowed either by the ladder or by LegacyGrowAutofitOverflow. With that
        // flag, the width must be unbounded or the summed raw column minima must exceed the
        // available width. For example, minima summing to 620 against 600 available allow growth.
        var allowLegacyGrowth =
            (ctx.Compatibility.LegacyGrowAutofitOverflow
             && (!double.IsFinite(availableWidth)
                 || LegacyAutofitOverbandTotal(table, grid, columnCount, ctx) > availableWidth))
            || useLegacyGrowthLadder;
        // The grid-proportional split needs a resolved target, no legacy growth, and a grid sum
        // near that target.
        var useGridProportionalSplit = hasResolvedTableTarget
                                        && !allowLegacyGrowth
                                        && resolvedTableTarget.HasValue
                                        && AutofitPreferredWidthResolver.GridSumNearTarget(
                                            table.Grid.ColumnWidths, resolvedTableTarget.GetValueOrDefault());
        var hasOverbandDemand = OverbandAutofit.TryGetDemand(effectiveTableWidth, availableWidth, out var overbandDemand);
        var legacyOverband = ctx.Compatibility.LegacyGrowAutofitOverflow && double.IsFinite(availableWidth);

        // Only top-level tables outside nested cell content take the overband path.
        var hasOverbandContext = !(ctx.Compatibility.LegacyGrowAutofitOverflow && hasOverbandDemand)
                                 && (hasOverbandDemand || legacyOverband)
                                 && !useLegacyGrowthLadder
                                 && !useGridProportionalSplit
                                 && ctx.CellContentDepth == 0
                                 && ctx.CellFloatPage is not null;
        if (hasOverbandContext)
        {
            // Growth and split are both off here and only the minima are read, so the interior
            // widths are the content minima alone.
            var interior = ResolveColumnMinimumAndMaximum(
                table,
                grid,
                columnCount,
                ctx,
                columnPreferredWidths,
                growPreferredColumns: false,
                useGridProportionalSplit: false,
                interiorGridSplit: false)
                .Minimum;
            var interiorTotal = interior.Sum();
            // Preferred widths are kept, and the overband path is abandoned, when the interior
            // minima fit under the demand and at least one column has a positive preferred width.
            var keepsPreferredWidths = hasOverbandDemand
                                       && interiorTotal < overbandDemand
                                       && HasPinnableColumnPreferredWidth(columnPreferredWidths);
            // The overband result is flagged with OverbandOverflow. Without a demand, it is taken
            // only when the interior minima exceed the available width, which is the legacy case.
            if (!keepsPreferredWidths && (hasOverbandDemand || interiorTotal > availableWidth))
            {
                return new ResolvedTableColumns(
                    OverbandAutofit.Distribute(interior, overbandDemand, out var overbandTotal),
                    overbandTotal)
                {
                    OverbandOverflow = true
                };
            }
        }

        // Percent fractions are read only with a resolved table target and no legacy growth.
        var columnPctFractions = hasResolvedTableTarget && !allowLegacyGrowth
            ? AutofitPreferredWidthResolver.ResolveColumnPctFractions(grid, columnCount)
            : null;
        // A table whose columns all carry percent fractions skips the pinned
        // percent allocation.
        if (columnPctFractions is not null
            && Array.TrueForAll(columnPctFractions, static fraction => fraction.HasValue))
        {
            columnPctFractions = null;
        }
        // Because a table made entirely of percent columns has its fractions nulled just above,
        // such a table never uses the interior grid split.
        var useInteriorGridSplit = useGridProportionalSplit && columnPctFractions is not null;
        // This second pass uses the real flags: legacy growth raises maxima to grid or preferred
        // widths, and the split flags replace maxima with grid weights.
        var (minimum, autofitMax) = ResolveColumnMinimumAndMaximum(
            table,
            grid,
            columnCount,
            ctx,
            columnPreferredWidths,
            growPreferredColumns: allowLegacyGrowth,
            useGridProportionalSplit,
            interiorGridSplit: useInteriorGridSplit);

        // The sum of the minima and the sum of the maxima are what ChooseAutofitWidth weighs
        // against the table width and the available width.
        var preferredTotal = minimum.Sum();
        var autofitTotal = autofitMax.Sum();
        var chosenWidth = AutofitColumnDistributor.ChooseAutofitWidth(
            effectiveTableWidth, availableWidth, resolvedTableTarget,
            preferredTotal, autofitTotal, allowLegacyGrowth);
        // This grid-proportional distribution applies only without a resolved target or legacy
        // growth. It needs a finite positive chosen width and grid proportions matching the
        // preferred widths. The grid sum must also be near that width and fit within it, and a
        // proportional split must keep every column's minimum content.
        var useGridProportional =
            !resolvedTableTarget.HasValue
            && !allowLegacyGrowth
            && double.IsFinite(chosenWidth)
            && chosenWidth > 0
            && GridWidthsMatchPreferred(table.Grid.ColumnWidths, columnPreferredWidths)
            && AutofitPreferredWidthResolver.GridSumNearTarget(table.Grid.ColumnWidths, chosenWidth)
            && AutofitPreferredWidthResolver.GridSumFitsWithinResolvedWidth(
                table.Grid.ColumnWidths, chosenWidth)
            && AutofitColumnDistributor.GridProportionalSplitHoldsMinContent(
                table.Grid.ColumnWidths, minimum, chosenWidth);
        // Percent columns in a table without a resolved target drive the width through
        // PctDrivenAutoWidth and DistributePctColumns.
        var autoPctFractions = !resolvedTableTarget.HasValue && !allowLegacyGrowth
            ? AutofitPreferredWidthResolver.ResolveColumnPctFractions(grid, columnCount)
            : null;
        if (autoPctFractions is not null && double.IsFinite(availableWidth))
        {
            // This widens the choice to the percent-driven width, capped at the available width
            // and never below 0. For example, available 500, chosen 300 and percent-driven 400
            // give min(500, max(300, 400)) = 400.
            chosenWidth = Math.Min(
                Math.Max(0, availableWidth),
                Math.Max(chosenWidth, PctDrivenAutoWidth(autofitMax, autoPctFractions, availableWidth)));
        }
        // Oversubscribed percent fractions are considered only when tblW is itself a percent width
        // that resolved to a target.
        var oversubscribedPctFractions = !allowLegacyGrowth
                                        && resolvedTableTarget.HasValue
                                        && effectiveTableWidth.Type == TableWidthType.Pct
                                            ? AutofitPreferredWidthResolver.ResolveOversubscribedPctFractions(
                                                grid, columnCount)
                                            : null;
        // In interior grid split mode the maxima already equal grid weights, so pinned percents
        // are dropped. With a resolved target, neither percent-column nor grid-proportional
        // distribution can then apply either. That leaves the oversubscribed or plain AutoFit
        // distribution.
        var pinnedPctFractions = useInteriorGridSplit
            ? null
            : columnPctFractions;
        // The first matching branch wins, so percent-column handling takes priority over grid
        // proportions and the plain AutoFit spread. Each percent branch requires a finite positive
        // chosen width.
        if (autoPctFractions is not null && double.IsFinite(chosenWidth) && chosenWidth > 0)
        {
            autofitMax = AutofitColumnDistributor.DistributePctColumns(minimum, autoPctFractions, chosenWidth);
        }
        else if (pinnedPctFractions is not null && double.IsFinite(chosenWidth) && chosenWidth > 0)
        {
            autofitMax = AutofitColumnDistributor.DistributeWithPinnedPctColumns(
                minimum, autofitMax, pinnedPctFractions, chosenWidth);
        }
        else if (oversubscribedPctFractions is not null && double.IsFinite(chosenWidth) && chosenWidth > 0)
        {
            autofitMax = AutofitColumnDistributor.DistributePctSequential(
                minimum, oversubscribedPctFractions, chosenWidth);
        }
        else if (useGridProportional)
        {
            autofitMax = AutofitColumnDistributor.DistributeGridProportional(
                minimum, table.Grid.ColumnWidths, chosenWidth);
        }
        else
        {
            autofitMax = AutofitColumnDistributor.DistributeAutofitWidth(
                minimum, autofitMax, chosenWidth, availableWidth,
                hasResolvedTableTarget, allowLegacyGrowth);
        }

        // The reported total is the sum of the final column widths, not the chosen width itself.
        var resolvedTotal = autofitMax.Sum();
        return new ResolvedTableColumns(autofitMax, resolvedTotal);
    }

    /// <summary>
    /// The table width percent columns need so that each one's maximum
    /// content fits its percent share while the remaining columns fit the
    /// leftover share. Returns 0 without percent columns and the available
    /// width when the percentages (nearly) reach 100%.
    /// </summary>
    internal static double PctDrivenAutoWidth(
        double[] maxContent,
        double?[] pctFractions,
        double availableWidth)
    {
        // maxShare is the table width at which the widest percent column's content just fills its
        // share.
        var maxShare = 0d;
        var pctTotal = 0d;
        var nonPctContent = 0d;
        for (var index = 0; index < pctFractions.Length; index++)
        {
            // Null or non-positive fractions count as ordinary columns, whose maximum content must
            // fit the leftover share.
            if (pctFractions[index] is { } fraction and > 0)
            {
                pctTotal += fraction;
                maxShare = Math.Max(maxShare, maxContent[index] / fraction);
            }
            else
            {
                nonPctContent += maxContent[index];
            }
        }

        // With no positive percent fraction there is no percent demand, so 0 leaves the caller's
        // chosen width unchanged.
        if (pctTotal <= 0)
        {
            return 0;
        }

        // Near 100% the leftover share approaches zero and the division below would blow up, so
        // the available width is used instead.
        if (pctTotal >= 0.995)
        {
            return Math.Max(0, availableWidth);
        }

        // For example, maxima [100, 50, 150] with fractions [0.25, null, 0.5] give pctTotal 0.75
        // and maxShare max(400, 300) = 400. The leftover gives 50 / 0.25 = 200, so the result is
        // 400.
        return Math.Max(maxShare, nonPctContent / (1d - pctTotal));
    }

    private static bool HasPinnableColumnPreferredWidth(double?[] columnPreferredWidths)
    {
        foreach (var preferred in columnPreferredWidths)
        {
            // Only a positive preferred width counts; null, zero or negative entries are ignored.
            if (preferred is { } width && width > 0)
            {
                return true;
            }
        }

        return false;
    }

    private static bool GridWidthsMatchPreferred(
        IReadOnlyList<double> gridWidths, double?[] columnPreferredWidths)
    {
        var gridSum = AutofitColumnDistributor.GridSum(gridWidths);
        var preferredSum = 0d;
        var hasAny = false;
        // Columns with no positive grid weight are skipped. Any weighted column without a positive
        // preferred width makes the match fail at once.
        for (var index = 0; index < columnPreferredWidths.Length; index++)
        {
            if (AutofitColumnDistributor.GridWeight(gridWidths, index) <= 0)
            {
                continue;
            }

            if (columnPreferredWidths[index] is not { } preferred || preferred <= 0)
            {
                return false;
            }

            hasAny = true;
            preferredSum += preferred;
        }

        // An empty, zero-sum or all-skipped grid never matches, which also keeps the divisions
        // below from using a zero denominator.
        if (!hasAny || gridSum <= 0 || preferredSum <= 0)
        {
            return false;
        }

        for (var index = 0; index < columnPreferredWidths.Length; index++)
        {
            var gridWeight = AutofitColumnDistributor.GridWeight(gridWidths, index);
            if (gridWeight <= 0)
            {
                continue;
            }

            var preferred = columnPreferredWidths[index]!.Value;
            // Each column's share of the grid must be within 0.03 of its share of the preferred
            // total. For example, grid [300, 700] against preferred [320, 680] gives 0.30 against
            // 0.32, so it matches.
            if (Math.Abs(gridWeight / gridSum - preferred / preferredSum) > 0.03)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Raw intrinsic min/max content widths per grid column of the table's
    /// rows, raised by spanning cell intrinsics that cannot fit inside the
    /// columns they span (ECMA-376 §17.4.24 gridSpan). No preferred-width
    /// clamp is applied here.
    /// </summary>
    private static RawColumnContent TableColumnContent(
        TableModel table, TableGridIndex grid, int columnCount, LayoutContext ctx)
    {
        var gridMin = new double[columnCount];
        var gridMax = new double[columnCount];
        var unpreferredSpans = new List<SpanningCellIntrinsic>();
        // Table-level border insets are resolved once and reused for every row.
        var tableBorders = TableFrameBuilder.ResolveBorderInsets(table);
        for (var rowIndex = 0; rowIndex < grid.Rows.Count; rowIndex++)
        {
            var row = grid.Rows[rowIndex];
            var modelRow = table.Rows[rowIndex];
            foreach (var cell in row.Cells)
            {
                // Continuation cells of a horizontal merge are skipped, because the starting cell
                // already carries the span and its content.
                if (cell.IsHorizontalMergeContinuation)
                {
                    continue;
                }

                var modelMargins = cell.Cell.Properties.Margins.Resolve(table.Properties.CellMargins);
                var rowBorders = TableBorderGeometry.RowInsets(table, modelRow, tableBorders);
                var cellBorders = TableBorderGeometry.ResolveCellHorizontalBorders(
                    modelRow, cell.CellIndex, rowBorders,
                    leadingColumn: cell.Start == 0,
                    trailingColumn: cell.End >= columnCount);
                // Each side uses the larger of the cell margin and the border inset, not their
                // sum. For example, a left margin of 108 with a border inset of 50 gives 108.
                var horizontalFrame = Math.Max(modelMargins.Left, cellBorders.LeftInset)
                    + Math.Max(modelMargins.Right, cellBorders.RightInset);
                var content = MeasureIntrinsic(cell.Cell.Blocks, ctx);
                var required = new IntrinsicWidth(
                    content.Min + horizontalFrame,
                    content.Max + horizontalFrame);
                // A single-span cell raises its own column's minimum and maximum directly, so the
                // widest cell in each column wins.
                if (cell.Span == 1)
                {
                    gridMin[cell.Start] = Math.Max(gridMin[cell.Start], required.Min);
                    gridMax[cell.Start] = Math.Max(gridMax[cell.Start], required.Max);
                }
                else
                {
                    // Every spanning cell is deferred until all rows are read, so its deficit is
                    // spread over the final single-column widths.
                    unpreferredSpans.Add(new SpanningCellIntrinsic(
                        cell.Start,
                        cell.End,
                        required)
                    {
                        HasPreferredWidth = cell.Cell.Properties.PreferredWidth is
                        {
                            Type: TableWidthType.Dxa or TableWidthType.Pct,
                            Value: > 0
                        }
                    });
                }
            }
        }

        var isPreferred = AutofitPreferredWidthResolver.ResolveColumnPctFractions(grid, columnCount);
        // Columns with a percent fraction are passed as pinned to the deficit distribution.
        Func<int, bool>? gridPinned = isPreferred is null ? null : index => isPreferred[index] is not null;
        foreach (var spanned in unpreferredSpans)
        {
            AutofitColumnDistributor.DistributeIntrinsicDeficit(
                gridMin, spanned.Start, spanned.End, spanned.Width.Min, gridPinned);
            AutofitColumnDistributor.DistributeIntrinsicDeficit(
                gridMax, spanned.Start, spanned.End, spanned.Width.Max, gridPinned);
        }

        // Every spanning cell raised the grid above, but only those without a positive dxa or pct
        // preferred width are kept for ResolveUnpreferredSpanMaxima.
        return new RawColumnContent(gridMin, gridMax)
        {
            UnpreferredSpans = unpreferredSpans.Where(static s => !s.HasPreferredWidth).ToArray(),
        };
    }

    /// <summary>
    /// The sum of the table's raw per-column minimum content widths, read
    /// through the context's table column content cache; the legacy-autofit
    /// overflow guard compares it against the available width.
    /// </summary>
    private static double LegacyAutofitOverbandTotal(
        TableModel table, TableGridIndex grid, int columnCount, LayoutContext ctx)
    {
        // This goes through the same cache as ResolveColumnMinimumAndMaximum, so this guard and
        // later passes share one measurement of the table.
        return ctx.TableColumnContent(table, _ => TableColumnContent(table, grid, columnCount, ctx)).Min.Sum();
    }

    /// <summary>
    /// Per-column minimum and maximum widths: the raw content widths, with
    /// the maxima raised to grid widths, preferred widths or spanning-cell
    /// maxima as the flags request.
    /// </summary>
    private static (double[] Minimum, double[] Maximum) ResolveColumnMinimumAndMaximum(
        TableModel table,
        TableGridIndex grid,
        int columnCount,
        LayoutContext ctx,
        double?[] columnPreferredWidths,
        bool growPreferredColumns,
        bool useGridProportionalSplit,
        bool interiorGridSplit = false)
    {
        var content = ctx.TableColumnContent(table, _ => TableColumnContent(table, grid, columnCount, ctx));
        // These are cloned so that the writes below never reach the arrays held in the cached
        // content.
        var minimum = (double[])content.Min.Clone();
        var maximum = (double[])content.Max.Clone();
        var spanMaxima = ResolveUnpreferredSpanMaxima(content, grid, columnCount, columnPreferredWidths);
        for (var index = 0; index < maximum.Length; index++)
        {
            // Under legacy growth, a column with grid weight takes the larger of that weight and
            // its preferred width, bypassing content minima entirely.
            var growWeight = growPreferredColumns
                ? AutofitColumnDistributor.GridWeight(table.Grid.ColumnWidths, index)
                : 0d;
            if (growWeight > 0)
            {
                maximum[index] = Math.Max(growWeight, columnPreferredWidths[index].GetValueOrDefault());
                continue;
            }

            var splitWeight = useGridProportionalSplit
                ? AutofitColumnDistributor.GridWeight(table.Grid.ColumnWidths, index)
                : 0d;
            if (splitWeight > 0)
            {
                // An interior grid split uses the grid weight alone, even when a larger preferred
                // width exists.
                maximum[index] = interiorGridSplit
                    ? splitWeight
                    : Math.Max(splitWeight, columnPreferredWidths[index].GetValueOrDefault());
            }
            else if (columnPreferredWidths[index] is { } preferred)
            {
                // A preferred column is kept at least at its content minimum and at the width its
                // unpreferred spans demand.
                maximum[index] = Math.Max(
                    Math.Max(preferred, minimum[index]),
                    spanMaxima is not null ? spanMaxima[index] : 0d);
            }
            else
            {
                // Columns with no preferred width keep their content maximum, raised to the
                // minimum so that the maximum is never smaller.
                maximum[index] = Math.Max(maximum[index], minimum[index]);
            }
        }

        return (minimum, maximum);
    }

    /// <summary>
    /// Per-column maxima seeded with the preferred widths (or the raw maxima)
    /// and raised by the spans without a preferred width; null when there are
    /// no such spans or no positive preferred width.
    /// </summary>
    private static double[]? ResolveUnpreferredSpanMaxima(
        RawColumnContent content, TableGridIndex grid, int columnCount, double?[] columnPreferredWidths)
    {
        // Without unpreferred spans, or without any positive preferred width, the caller falls
        // back to 0 for the span term.
        if (content.UnpreferredSpans.Count == 0
            || !columnPreferredWidths.Any(static preferred => preferred is > 0))
        {
            return null;
        }

        var maxima = new double[columnCount];
        for (var index = 0; index < columnCount; index++)
        {
            // Preferred widths seed the maxima where present; other columns start from their raw
            // content maximum.
            maxima[index] = columnPreferredWidths[index] ?? content.Max[index];
        }

        var pctFractions = AutofitPreferredWidthResolver.ResolveColumnPctFractions(grid, columnCount);
        Func<int, bool>? gridPinned = pctFractions is null ? null : index => pctFractions[index] is not null;
        foreach (var spanned in content.UnpreferredSpans)
        {
            // The same pinning rule as in TableColumnContent keeps percent columns out of the span
            // deficit where DistributeIntrinsicDeficit honours it.
            AutofitColumnDistributor.DistributeIntrinsicDeficit(
                maxima, spanned.Start, spanned.End, spanned.Width.Max, gridPinned);
        }

        return maxima;
    }

    /// <summary>
    /// Measures the content's intrinsic widths: the widest block minimum
    /// (floor) and, across the blocks, the widest maximum.
    /// </summary>
    public static IntrinsicWidth MeasureIntrinsic(
        IReadOnlyList<DocumentBlock> blocks, LayoutContext ctx)
    {
        // A null block list throws; an empty one measures as (0, 0).
        ArgumentNullException.ThrowIfNull(blocks);

        var minimum = 0d;
        var maximum = 0d;
        // Blocks are combined by maximum, not by sum. For example, blocks (20, 80) and (40, 60)
        // give (40, 80).
        foreach (var block in blocks)
        {
            var measured = MeasureBlockIntrinsic(block, ctx);
            minimum = Math.Max(minimum, measured.Min);
            maximum = Math.Max(maximum, measured.Max);
        }

        // The maximum is raised to the minimum so callers can rely on Max >= Min.
        return new IntrinsicWidth(minimum, Math.Max(minimum, maximum));
    }

    /// <summary>
    /// Intrinsic widths of one paragraph or nested table block.
    /// </summary>
    private static IntrinsicWidth MeasureBlockIntrinsic(DocumentBlock block, LayoutContext ctx)
    {
        if (block is ParagraphModel paragraph)
        {
            return AutofitParagraphIntrinsic.Measure(paragraph, ctx);
        }

        if (block is TableModel table)
        {
            // Nested tables recurse through MeasureTableIntrinsic, which can reach
            // TableColumnContent and MeasureIntrinsic again for deeper cells.
            return MeasureTableIntrinsic(table, ctx);
        }

        // Other blocks carry no intrinsic width.
        return new IntrinsicWidth(0, 0);
    }

    /// <summary>
    /// Intrinsic widths of a nested table: the sums of its per-column
    /// minimum and maximum widths, with percent widths resolved against an
    /// unbounded base.
    /// </summary>
    private static IntrinsicWidth MeasureTableIntrinsic(TableModel table, LayoutContext ctx)
    {
        var grid = TableGridIndex.For(table);
        if (grid.ColumnCount == 0)
        {
            return new IntrinsicWidth(0, 0);
        }

        // An infinite percent base means percent widths in the nested table resolve against an
        // unbounded base rather than the enclosing cell.
        var preferred = AutofitPreferredWidthResolver.ResolveColumnPreferredWidths(
            table, grid, OverbandAutofit.EffectiveWidth(table), double.PositiveInfinity, grid.ColumnCount);
        // Growth follows the legacy overflow flag and no grid split is applied, so the nested
        // table reports its content-driven width range.
        var (columnMin, columnMax) = ResolveColumnMinimumAndMaximum(
            table,
            grid,
            grid.ColumnCount,
            ctx,
            preferred,
            growPreferredColumns: ctx.Compatibility.LegacyGrowAutofitOverflow,
            useGridProportionalSplit: false);
        var minimum = columnMin.Sum();
        var maximum = columnMax.Sum();
        // The maximum is clamped to at least the minimum, as in MeasureIntrinsic.
        return new IntrinsicWidth(minimum, Math.Max(minimum, maximum));
    }
}
