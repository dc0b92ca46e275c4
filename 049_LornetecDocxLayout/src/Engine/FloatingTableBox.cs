using System.Linq;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

// A floating table's box. The float's provisional measure is one shared instance, so every
// consumer measures and places the same horizontal extent. A percentage width is replaced with
// its resolved point width before that measure.
internal readonly record struct FloatingTableBox(TableModel Table, double AvailableWidth, TableFrame Provisional)
{
    /// <summary>
    /// Both Width and Height come from the single provisional frame so every consumer agrees on the
    /// box.
    /// </summary>
    public double Width => Provisional.Bounds.Width;

    public double Height => Provisional.Bounds.Height;

    // Distance from the table's top to the bottom of its first row.
    public double? FirstRowExtent =>
        Provisional.Rows.Count > 0
            ? Provisional.Rows[0].Bounds.Y + Provisional.Rows[0].Bounds.Height - Provisional.Bounds.Y
            : null;

    /// <summary>
    /// Resolves a percentage width against the content width, then measures the whole table once at
    /// the given position to produce the shared provisional frame.
    /// </summary>
    public static FloatingTableBox Measure(
        TableModel original,
        double contentWidth,
        double x,
        double y,
        LayoutOptions options,
        IBlockFlow flow,
        LayoutContext ctx)
    {
        TableModel table = original;
        // If the percentage cannot be resolved the original width is kept and the table is
        // measured unchanged.
        if (original.Properties.Width.Type == TableWidthType.Pct &&
            TableWidthValueResolver.TryResolveTableTarget(original.Properties.Width, contentWidth, out double? target) &&
            target is { } widthTarget)
        {
            table = original with
            {
                Properties = original.Properties with { Width = TableWidthValue.Points(widthTarget) },
            };
        }

        double gridSum = table.Grid.ColumnWidths.Count > 0 ? table.Grid.ColumnWidths.Sum() : 0;
        // The available width is never narrower than the grid, so a grid wider than the content is
        // not squeezed during measuring.
        double availableWidth = Math.Max(gridSum, contentWidth);
        // Scratch shares the caches for measure-shaped work; the measure's own placement isn't
        // exported.
        LayoutContext measureContext = ctx.CreateScratch();
        TableFrame provisional = TableBlockLayout.MeasureWhole(
            table, x, y, availableWidth, ctx.Document.DefaultTabStop, options, flow, measureContext).Frame;
        return new FloatingTableBox(table, availableWidth, provisional);
    }

    // The box between the first row's leading cell margin and its trailing cell margin, when the
    // compatibility settings anchor floats to the grid box; otherwise the full width.
    public (double GridBoxStart, double GridBoxWidth) GridBox(LayoutCompatibility compatibility)
    {
        (double gridStart, double gridEnd) = compatibility.FloatTableAnchorsGridBox ? ResolvedGridBox(Table) : (0, 0);
        // Clamped at zero so cell margins wider than the table cannot yield a negative width.
        return (gridStart, Math.Max(0, Width - gridStart - gridEnd));
    }

    // The first non-empty row's first-cell left margin and last-cell right margin, falling back to
    // the table's cell margins.
    private static (double GridStart, double GridEnd) ResolvedGridBox(TableModel table)
    {
        CellMargins tableMargins = table.Properties.CellMargins;
        // Rows without cells are skipped; if every row is empty both sides use the table's cell
        // margins.
        TableRow? firstRow = table.Rows.FirstOrDefault(row => row.Cells.Count > 0);
        double left = firstRow?.Cells[0].Properties.Margins.Resolve(tableMargins).Left ?? tableMargins.Left;
        double right = firstRow is { } last
            ? last.Cells[^1].Properties.Margins.Resolve(tableMargins).Right
            : tableMargins.Right;
        // Negative margins are clamped to zero so the grid box is never wider than the table.
        return (Math.Max(0, left), Math.Max(0, right));
    }
}
