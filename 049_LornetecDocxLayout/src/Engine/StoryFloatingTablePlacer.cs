/*
 * Places a floating table inside a header/footer story or, when cell frames are passed, inside a
 * table cell. The table box is measured first, its position is projected into vertical and
 * horizontal anchors, an origin is resolved from those, and the whole table is then laid out at
 * that origin. Cell placements have their X clamped into the content band. ResolveCellFloatOriginX
 * resolves only X, using zero-height frames from CellStoryFrames.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>Story floating tables use the same OOXML DTO semantics as main flow.</summary>
internal static class StoryFloatingTablePlacer
{
    /// <summary>Measures, projects, resolves and lays out one floating table in a header/footer story.</summary>
    public static (TableFrame Frame, IReadOnlyList<AnchorPlacement> Placements) Place(
        TableModel original,
        TablePosition pos,
        PageSetup page,
        double containerX,
        double contentWidth,
        double cursorY,
        LayoutOptions options,
        IBlockFlow flow,
        LayoutContext ctx,
        CellContainerFrames? cell = null)
    {
        var document = ctx.Document;
        var box = FloatingTableBox.Measure(original, contentWidth, containerX, cursorY, options, flow, ctx);
        var table = box.Table;
        var totalAvail = box.AvailableWidth;
        var width = box.Width;
        var height = box.Height;

        var (vertical, horizontal) = FloatingTableAnchoring.Project(pos);
        // The containing block starts at the current cursor and has zero height, so vertical
        // anchoring is resolved against a line rather than an area.
        var containingBlock = new LayoutRect(containerX, cursorY, contentWidth, 0);
        var diagnostics = new List<Diagnostic>();
        var (x, y) = FloatResolver.ResolveFloatOrigin(
            vertical, horizontal, width, height, page,
            containerX, contentWidth, containingBlock,
            containerX, cursorY, table.SourcePath, diagnostics, cell);
        // Only cell stories are clamped; header/footer tables keep whatever X the resolver
        // returned, even outside the content area.
        if (cell.HasValue)
            x = PlaceInContentArea(x, width, containerX, contentWidth);

        // Layout uses the measured available width, not the resolved table width, together with
        // the document's default tab stop.
        var (frame, placements) = TableBlockLayout.MeasureWhole(
            table, x, y, totalAvail, document.DefaultTabStop, options, flow, ctx);

        var diagnostic = new Diagnostic("table-floating", DiagnosticSeverity.Info,
            $"Floating table placed out of flow in a {(cell is null ? "header/footer" : "table-cell")} story at ({x:0.#}, {y:0.#})pt, size {width:0.#}x{height:0.#}pt.",
            table.SourcePath);
        // Header/footer diagnostics are appended directly, while cell diagnostics go through
        // AddDiagnosticOnce instead.
        if (cell is null)
        {
            ctx.Diagnostics.Add(diagnostic);
            ctx.Diagnostics.AddRange(diagnostics);
        }
        else
        {
            ctx.AddDiagnosticOnce(diagnostic);
            foreach (var d in diagnostics) ctx.AddDiagnosticOnce(d);
        }

        return (frame, placements);
    }

    /// <summary>Creates empty-bottom frames for a direct table-cell floating CT_Tbl.</summary>
    internal static CellContainerFrames CellStoryFrames(double x, double width, double y) =>
        new(new LayoutRect(x, y, width, 0), new LayoutRect(x, y, width, 0));

    /// <summary>Resolves a cell floating table's visible X origin before protected-height measurement.</summary>
    internal static double ResolveCellFloatOriginX(
        TableModel table, TablePosition pos, PageSetup page,
        double bandX, double bandWidth, double y, double width,
        List<Diagnostic> diagnostics)
    {
        var (vertical, horizontal) = FloatingTableAnchoring.Project(pos);
        // bandX serves as both the container edge and the anchor X, and the frames built from it
        // have zero height at y.
        var x = FloatResolver.ResolveFloatOriginX(vertical, width, page, bandX, bandWidth, bandX,
            table.SourcePath, diagnostics, CellStoryFrames(bandX, bandWidth, y));
        return PlaceInContentArea(x, width, bandX, bandWidth);
    }

    /// <summary>
    /// Keeps the table's right edge inside the band, but the left edge wins when the table is too
    /// wide. Example: contentX 72, contentWidth 400, width 100, x 390 gives min(390, 372) = 372,
    /// then max(72, 372) = 372; with width 500, min(390, -28) = -28, so the result becomes 72.
    /// </summary>
    private static double PlaceInContentArea(double x, double width, double contentX, double contentWidth) =>
        Math.Max(contentX, Math.Min(x, contentX + contentWidth - width));
}
