using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The width budget a table's declared total leaves for a spanned cell: the total minus the
/// declared widths of the grid columns outside the span.
/// </summary>
/// <param name="Total">The table's declared total width.</param>
/// <param name="DeclaredWidths">One declared width per grid column.</param>
internal readonly record struct PhantomSpanBudget(double Total, IReadOnlyList<double> DeclaredWidths)
{
    // Total from the table's resolved target width; when that does not resolve to a positive
    // width, the gridCol sum is used only if allowGridFallback is set. Null when no positive
    // total results.
    public static PhantomSpanBudget? For(
        TableModel table,
        TableWidthValue tableWidth,
        double pctBaseWidth,
        IReadOnlyList<double> declaredWidths,
        bool allowGridFallback)
    {
        ArgumentNullException.ThrowIfNull(table);
        // Without allowGridFallback, an unresolved or non-positive target width gives no budget.
        double? total = TableWidthValueResolver.TryResolveTableTarget(tableWidth, pctBaseWidth, out double? target) && target is > 0
            ? target
            : allowGridFallback ? AutofitColumnDistributor.GridSum(table.Grid.ColumnWidths) : null;

        return total is > 0 ? new PhantomSpanBudget(total.Value, declaredWidths) : null;
    }

    // The total less the declared widths of every column outside [start, start + span).
    public double Remaining(int start, int span)
    {
        double reserved = 0;

        for (int index = 0; index < DeclaredWidths.Count; index++)
        {
            // Negative declared widths reserve nothing.
            if (index < start || index >= start + span)
                reserved += Math.Max(0, DeclaredWidths[index]);
        }

        // The result can be zero or negative when the outside columns already use up the total.
        return Total - reserved;
    }

    // Caps a cell's spanned width at the remaining space. Identity without a width or a budget;
    // null when nothing remains.
    public static double? Clamp(double? width, PhantomSpanBudget? budget, int start, int span)
    {
        // With no width or no budget the width passes through unchanged, including null.
        if (width is not { } w || budget is not { } b)
            return width;

        double remaining = b.Remaining(start, span);

        // Example: total 500, outside columns 200 and 250, leave 50, so a 120 span becomes 50.
        // With no space left the result is null, not 0.
        return remaining <= 0 ? null : Math.Min(w, remaining);
    }

    // Whether any row reserves grid columns before or after its cells with a declared width.
    public static bool HasPhantomWidth(TableModel table, TableGridIndex grid)
    {
        ArgumentNullException.ThrowIfNull(table);
        ArgumentNullException.ThrowIfNull(grid);

        for (int index = 0; index < grid.Rows.Count; index++)
        {
            var row = grid.Rows[index];
            // Model rows are read by grid row index, so both lists must have the same length and
            // order.
            var rowProperties = table.Rows[index].Properties;

            if ((row.GridBefore > 0 && rowProperties.WidthBefore.HasValue)
                || (row.GridAfter > 0 && rowProperties.WidthAfter.HasValue))
            {
                return true;
            }
        }

        return false;
    }
}
