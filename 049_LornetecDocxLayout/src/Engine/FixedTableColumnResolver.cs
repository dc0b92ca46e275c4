using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

// Fixed-layout (tblLayout/@w:type='fixed') column-width resolution: the declared grid
// widths, widened by preferred cell / gridBefore / gridAfter widths, then scaled to the
// resolved table width when there is one.

internal static class FixedTableColumnResolver
{
    public static ResolvedTableColumns Resolve(TableModel table,
        TableGridIndex grid, double pctBaseWidth)
    {
        // Two passes when the table has phantom (gridBefore/gridAfter) width: the first pass
        // resolves the columns without sizing the phantom spans, and its column widths feed
        // the phantom budget. The second pass sizes the phantom spans clamped to that budget.
        var budget = PhantomSpanBudget.HasPhantomWidth(table, grid)
            ? PhantomSpanBudget.For(table, table.Properties.Width, pctBaseWidth,
                ResolveOnce(table, grid, pctBaseWidth, null, false).ColumnWidths, false)
            : null;
        return ResolveOnce(table, grid, pctBaseWidth, budget, true);
    }

    // One resolution pass. When `excludePhantomCells` is false the gridBefore/gridAfter
    // spans are left as declared; otherwise their resolved widths are clamped to `budget`.
    private static ResolvedTableColumns ResolveOnce(TableModel table,
        TableGridIndex grid, double pctBaseWidth, PhantomSpanBudget? budget,
        bool excludePhantomCells)
    {
        // Negative declared grid widths are floored at zero before any widening, so a bad
        // w:gridCol value can never shrink a span.
        var available = table.Grid.ColumnWidths.Select(width => Math.Max(0.0, width)).ToList();
        var columnWidthsScaled = Enumerable.Repeat<double?>(null, available.Count).ToList();
        // A table with neither declared grid columns nor cells yields an empty, zero-width result
        // rather than scaling nothing.
        if (available.Count == 0 && grid.ColumnCount == 0)
            return new ResolvedTableColumns(Array.Empty<double>(), 0);

        // Rows may reach past the declared grid; missing columns are appended so every cell index
        // below is in range.
        EnsureWidth(available, columnWidthsScaled, grid.ColumnCount);

        var hasTableTarget =
            TableWidthValueResolver.TryResolveTableTarget(
                table.Properties.Width, pctBaseWidth, out var tableTarget);

        foreach (var rowLayout in grid.Rows.Select((r, i) => (row: r, index: i)))
        {
            var gridRow = rowLayout.row;
            SetSpan(available, columnWidthsScaled, 0, gridRow.GridBefore,
                !excludePhantomCells
                    ? null
                    : PhantomSpanBudget.Clamp(
                        TableWidthValueResolver.ResolveWidthBefore(
                            table.Rows[rowLayout.index].Properties.WidthBefore,
                            tableTarget),
                        budget,
                        start: 0,
                        span: gridRow.GridBefore));
            foreach (var cell in gridRow.Cells)
            {
                // Only the cell that starts a vertical or horizontal merge contributes its
                // preferred width, so merged cells cannot widen the span twice.
                if (grid.IsMergedContinuation(rowLayout.index, cell.CellIndex))
                    continue;
                if (cell.IsHorizontalMergeContinuation)
                    continue;
                SetSpan(available, columnWidthsScaled, cell.Start, cell.Span,
                    TableWidthValueResolver.ResolveCellWidth(cell.Cell.Properties.PreferredWidth,
                        tableTarget));
            }
            SetSpan(available, columnWidthsScaled, gridRow.AfterStart, gridRow.GridAfter,
                !excludePhantomCells
                    ? null
                    : PhantomSpanBudget.Clamp(
                        TableWidthValueResolver.ResolveWidthAfter(
                            table.Rows[rowLayout.index].Properties.WidthAfter, tableTarget),
                        budget,
                        start: gridRow.AfterStart,
                        span: gridRow.GridAfter));
        }

        // Columns a span-1 cell sized replace the declared width outright, which can narrow a
        // column as well as widen it; unsized columns keep the grid width.
        for (var i = 0; i < available.Count; i++)
        {
            if (columnWidthsScaled[i].HasValue)
                available[i] = columnWidthsScaled[i]!.Value;
        }

        // For a fixed table whose w:tblW resolves to a positive width, the columns are
        // scaled to that table width, overriding the declared grid widths. Without a
        // resolved target the columns stay exactly as this pass sized them.
        if (hasTableTarget && tableTarget is > 0)
        {
            ScaleToTableTarget(available, tableTarget.Value);
        }

        // Negative results are floored again, and the total is the sum of the floored widths.
        var widths = available.Select(width => Math.Max(0.0, width)).ToArray();
        return new ResolvedTableColumns(widths, widths.Sum());
    }

    private static void EnsureWidth(List<double> available,
        List<double?> columnWidthsScaled, int minimumCount)
    {
        if (available.Count >= minimumCount)
            return;

        // Appended columns get 18.0 when a grid exists, or zero when there was no grid at all, so
        // a gridless table is sized purely by its cells.
        var fallback = available.Count > 0 ? 18.0 : 0.0;
        while (available.Count < minimumCount)
        {
            available.Add(fallback);
            columnWidthsScaled.Add(null);
        }
    }

    private static void SetSpan(List<double> available,
        List<double?> columnWidthsScaled,
        int start, int span, double? width)
    {
        if (width is null || span <= 0)
            return;

        EnsureWidth(available, columnWidthsScaled, start + span);
        // For a single-column span the widest preferred width among rows wins; a narrower later
        // row never shrinks the column.
        if (span == 1)
        {
            columnWidthsScaled[start] = columnWidthsScaled[start] is { } existing
                ? Math.Max(existing, width.Value)
                : width.Value;
            return;
        }

        // A multi-column span is only widened, never narrowed: the shortfall goes to its last
        // column. Example: columns 30 and 40 with a span width of 100 make the last column 70.
        var current = 0.0;
        for (var i = start; i < start + span; i++)
            current += columnWidthsScaled[i] ?? available[i];

        // A span already at least as wide as requested leaves every column unchanged.
        var remaining = width.Value - current;
        if (remaining <= 0)
            return;

        var lastIndex = start + span - 1;
        if (columnWidthsScaled[lastIndex] is { } lastScaled)
            columnWidthsScaled[lastIndex] = lastScaled + remaining;
        else
            available[lastIndex] += remaining;
    }

    // Scales the resolved columns so they sum to the absolute table target, preserving
    // the relative column distribution.
    private static void ScaleToTableTarget(List<double> available, double targetWidth)
    {
        // An all-zero column set cannot be scaled and stays at zero instead of dividing by zero.
        var sum = available.Sum();
        if (sum <= 0)
            return;

        // Example: columns 100 and 300 with a target of 200 give a factor of 0.5, which yields 50
        // and 150.
        var factor = targetWidth / sum;
        for (var i = 0; i < available.Count; i++)
            available[i] *= factor;
    }
}
