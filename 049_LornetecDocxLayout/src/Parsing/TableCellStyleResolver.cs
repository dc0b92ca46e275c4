using DocumentFormat.OpenXml.Wordprocessing;
using CellMarginOverride = Lornetec.Docx.Layout.Model.CellMarginOverride;
using TableCellBorders = Lornetec.Docx.Layout.Model.TableCellBorders;
using TableCellVerticalAlignment = Lornetec.Docx.Layout.Model.TableCellVerticalAlignment;
using TableGrid = Lornetec.Docx.Layout.Model.TableGrid;

namespace Lornetec.Docx.Layout.Parsing;

// Matches a cell position against a table style's conditional formatting (`tblStylePr`), gated by `tblLook`.
//   * Sides are overlaid in SideCascadeOrder; a later matching side wins. Only the sides in SideKeys
//     (first/last row, first/last column, horizontal bands) ever match.
//   * Row header / cant-split flags use their own side order (RowSideCascadeOrder).
//   * The horizontal band size defaults to 1 and is clamped to at least 1.
internal static class TableCellStyleResolver
{
    /// <summary>
    /// Reports the table style's cell-level inside borders (<c>w:tcPr/w:tcBorders/w:insideH</c>
    /// and <c>insideV</c>), whose drawing is deferred: only the table-level inside borders are drawn.
    /// </summary>
    internal static void ReportStyleDiagnostics(TableStyleDefinition style, List<Model.Diagnostic> diagnostics, string sourcePath)
    {
        if (style.HasDeferredInsideCellBorders)
        {
            diagnostics.Add(new Model.Diagnostic(
                "table-style-inside-cell-borders-deferred",
                Model.DiagnosticSeverity.Info,
                $"Table style '{style.StyleId}' declares inside borders on its cell properties; they are not drawn.",
                sourcePath));
        }
    }

    // The column count is the larger of the grid's and the widest walked row's span.
    internal static TableStyleContext BuildStyleContext(
        TableStyleDefinition? definition,
        TableLook look,
        IReadOnlyList<TableRow> rows,
        TableGrid grid,
        ThemeColors? themeColors = null)
    {
        // A row spanning more columns than the grid widens the count, so LastColumn matching uses
        // the widest row.
        var columnCount = grid.ColumnCount;
        foreach (var row in rows)
            columnCount = Math.Max(columnCount, TableGridWalk.WalkRow(row, "").ColumnSpan);
        return new TableStyleContext(definition, look, rows.Count, columnCount, themeColors);
    }

    // Returns the cell-level shading hex + the cell-level border overlay produced by the side+band matcher. Both
    // `(null, null)` when the context has no table style.
    internal static (string? ShadingFillHex, TableCellBorders? CellBorders) ResolveCellStyleFormat(
        CellPosition position, TableStyleContext context)
    {
        var style = context.Definition;
        if (style is null)
            return (null, null);

        // Overlay returns a new composite here, so the shared Base is never changed.
        var composed = style.Base;
        foreach (var side in SideCascadeOrder)
        {
            // The corner and vertical-band entries in SideCascadeOrder are skipped here, and
            // SideMatch also rejects them.
            if (!SideKeys.Contains(side)) continue;
            if (!style.Conditionals.TryGetValue(side, out var block)) continue;
            if (!SideMatch(side, position, context)) continue;
            composed = composed.Overlay(block);
        }
        return (composed.CellShadingFillHex, composed.CellBorders);
    }

    // The cell-style paragraph/run deltas: the table style's own deltas with every matching side's
    // paragraph/run deltas overlaid in side order. Null when the context has no table style.
    internal static TableStyleParagraphContext? ResolveCellStyleParagraph(
        CellPosition position, TableStyleContext context)
    {
        var style = context.Definition;
        if (style is null) return null;

        // Cloned because Overlay changes the delta in place and the style's deltas are shared by
        // every cell.
        var paragraph = style.ParagraphDelta.Clone();
        var run = style.RunDelta.Clone();

        foreach (var side in SideCascadeOrder)
        {
            if (!SideKeys.Contains(side)) continue;
            if (!style.Conditionals.TryGetValue(side, out var block)) continue;
            if (!SideMatch(side, position, context)) continue;

            if (block.Paragraph is { } p) paragraph.Overlay(p);
            if (block.Run is { } r) run.Overlay(r);
        }
        return new TableStyleParagraphContext(paragraph, run);
    }

    // The cell-style geometry: cell margins overlaid from each matching side, and the vertical alignment of
    // the last matching side that sets one.
    internal static (CellMarginOverride CellMargins, TableCellVerticalAlignment? VerticalAlignment) ResolveCellStyleGeometry(
        CellPosition position, TableStyleContext context)
    {
        var style = context.Definition;
        if (style is null) return (default, null);

        var margins = default(CellMarginOverride);
        TableCellVerticalAlignment? valign = null;
        foreach (var side in SideCascadeOrder)
        {
            if (!SideKeys.Contains(side)) continue;
            if (!style.Conditionals.TryGetValue(side, out var block)) continue;
            if (!SideMatch(side, position, context)) continue;
            margins = margins.Overlay(block.CellMargins);
            // A side with no alignment keeps the one from an earlier side.
            valign = block.VerticalAlignment ?? valign;
        }
        return (margins, valign);
    }

    // Row header / cant-split flags: the style's base values, replaced by each matching row side in
    // RowSideCascadeOrder that sets them. The row's own trPr values are applied by the caller.
    internal static (bool? RowIsHeader, bool? RowCantSplit) ResolveRowStyleProperties(
        int rowIndex, TableStyleContext context)
    {
        var style = context.Definition;
        if (style is null) return (null, null);
        bool? isHeader = style.Base.RowIsHeader;
        bool? cantSplit = style.Base.RowCantSplit;
        // Only the row index is consulted for row sides.
        var position = new CellPosition(rowIndex, 0, 0, 0);
        foreach (var side in RowSideCascadeOrder)
        {
            if (!style.Conditionals.TryGetValue(side, out var block)) continue;
            if (!SideMatch(side, position, context)) continue;
            isHeader = block.RowIsHeader ?? isHeader;
            cantSplit = block.RowCantSplit ?? cantSplit;
        }
        return (isHeader, cantSplit);
    }

    // Row sides in overlay order; a later matching side wins.
    private static readonly TableStyleOverrideValues[] RowSideCascadeOrder =
    [
        TableStyleOverrideValues.Band2Horizontal, TableStyleOverrideValues.Band1Horizontal,
        TableStyleOverrideValues.FirstRow, TableStyleOverrideValues.LastRow,
    ];

    // True when the side's `tblLook` flag is set and the position satisfies the side; vertical bands and
    // corner cells never match.
    private static bool SideMatch(
        TableStyleOverrideValues side, CellPosition position, TableStyleContext context)
    {
        var look = context.Look;
        if (side == TableStyleOverrideValues.FirstRow)
            return look.FirstRow && position.Row == 0;
        if (side == TableStyleOverrideValues.LastRow)
            return look.LastRow && position.Row == context.RowCount - 1;
        if (side == TableStyleOverrideValues.FirstColumn)
            return look.FirstColumn && position.StartColumn == 0;
        // GridAfter is taken off the column count, so a row ending early before trailing grid
        // columns still counts its last cell as the last column. Example: 5 columns, GridAfter 1,
        // last column when EndColumn is 4.
        if (side == TableStyleOverrideValues.LastColumn)
            return look.LastColumn && position.EndColumn == context.ColumnCount - position.GridAfter;
        if (side == TableStyleOverrideValues.Band1Horizontal
            || side == TableStyleOverrideValues.Band2Horizontal)
            return BandMatch(side, position, context);
        return false;
    }

    private static bool BandMatch(
        TableStyleOverrideValues side, CellPosition position, TableStyleContext context)
    {
        var look = context.Look;
        if (look.NoHorizontalBand) return false;

        int firstBandRow = look.FirstRow ? 1 : 0;
        // With a header and a total row, banding covers rows 1 to RowCount-2; a table with fewer
        // than 3 rows then has no banded rows.
        int lastBandRow = look.LastRow ? context.RowCount - 2 : context.RowCount - 1;
        if (position.Row < firstBandRow || position.Row > lastBandRow) return false;

        // A zero or negative band size is treated as 1 to avoid dividing by zero.
        int bandSize = Math.Max(1, context.Definition?.RowBandSize ?? 1);
        // Bands are counted from the first banded row. Example: header on, band size 2: rows 1–2
        // are band1, 3–4 band2, 5–6 band1.
        bool band1 = ((position.Row - firstBandRow) / bandSize) % 2 == 0;
        return side == TableStyleOverrideValues.Band1Horizontal ? band1 : !band1;
    }

    // Cell sides in overlay order; a later matching side wins.
    private static readonly TableStyleOverrideValues[] SideCascadeOrder =
    [
        TableStyleOverrideValues.Band2Vertical,
        TableStyleOverrideValues.Band1Vertical,
        TableStyleOverrideValues.Band2Horizontal,
        TableStyleOverrideValues.Band1Horizontal,
        TableStyleOverrideValues.FirstColumn,
        TableStyleOverrideValues.LastColumn,
        TableStyleOverrideValues.FirstRow,
        TableStyleOverrideValues.LastRow,
        TableStyleOverrideValues.NorthWestCell,
        TableStyleOverrideValues.NorthEastCell,
        TableStyleOverrideValues.SouthWestCell,
        TableStyleOverrideValues.SouthEastCell,
    ];

    // The sides the cell matcher applies; any other `tblStylePr w:type=` contributes nothing.
    private static readonly HashSet<TableStyleOverrideValues> SideKeys =
    [
        TableStyleOverrideValues.FirstRow,
        TableStyleOverrideValues.LastRow,
        TableStyleOverrideValues.FirstColumn,
        TableStyleOverrideValues.LastColumn,
        TableStyleOverrideValues.Band1Horizontal,
        TableStyleOverrideValues.Band2Horizontal,
    ];
}
