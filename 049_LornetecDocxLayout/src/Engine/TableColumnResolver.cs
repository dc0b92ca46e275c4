using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Resolves table column widths. This is the layout owner of <c>w:tblLayout</c>: fixed
/// tables go to the fixed resolver, all others to the autofit resolver.
/// </summary>
internal static class TableColumnResolver
{
    public static ResolvedTableColumns Resolve(
        TableModel table, TableGridIndex grid, double availableWidth, LayoutContext ctx,
        double? pctBaseWidth = null)
    {
        // Only the table, grid and context are checked; widths may be any value.
        ArgumentNullException.ThrowIfNull(table);
        ArgumentNullException.ThrowIfNull(grid);
        ArgumentNullException.ThrowIfNull(ctx);

        // pctBaseWidth = base for percentage widths; defaults to availableWidth.
        var pctBase = pctBaseWidth ?? availableWidth;

        // Only an explicit Fixed layout takes the fixed path; the fixed resolver never sees the
        // available width, only the percentage base.
        return table.Properties.Layout == TableLayout.Fixed
            ? FixedTableColumnResolver.Resolve(table, grid, pctBase)
            : AutofitTableColumnResolver.Resolve(table, grid, availableWidth, ctx, pctBase);
    }

    /// <summary>
    /// Intrinsic width range of table-cell content — delegates to the autofit measurer.
    /// </summary>
    public static IntrinsicWidth MeasureIntrinsic(
        IReadOnlyList<DocumentBlock> blocks, LayoutContext ctx)
        => AutofitTableColumnResolver.MeasureIntrinsic(blocks, ctx);
}

/// <summary>Result of resolving a table's column widths.</summary>
internal sealed record ResolvedTableColumns(
    IReadOnlyList<double> ColumnWidths,
    double TableWidth)
{
    /// <summary>
    /// <c>true</c> when the authored grid couldn't fit the available width and the resolver
    /// overrode it. The table overflows, but its emitted geometry is self-consistent.
    /// </summary>
    public bool OverbandOverflow { get; init; }
}
