/*
 * Turns a WordprocessingML table row and its cells into the layout model's row and cell records.
 * ParseRow first walks the row's grid with TableGridWalk to get each cell's column range and span.
 * It then gets style-derived header and cantSplit values from TableCellStyleResolver and layers
 * the row's own trPr and tblPrEx width and borders over them. Each walked cell goes to ParseCell,
 * which passes the cell's content to the caller-supplied parseBlocks delegate and merges the
 * cell's tcPr over the style's fill, borders, margins and alignment. Unsupported cell features are
 * added to the shared diagnostics list as Info entries and do not stop parsing.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Units;
using HorizontalMerge = Lornetec.Docx.Layout.Model.HorizontalMerge;
using TableCell = Lornetec.Docx.Layout.Model.TableCell;
using TableCellProperties = Lornetec.Docx.Layout.Model.TableCellProperties;
using TableRow = Lornetec.Docx.Layout.Model.TableRow;
using TableRowProperties = Lornetec.Docx.Layout.Model.TableRowProperties;
using VerticalMerge = Lornetec.Docx.Layout.Model.VerticalMerge;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Parses a <c>w:tr</c> row (its properties, property exceptions, and cells) and a <c>w:tc</c> cell
/// (its properties and content).
/// </summary>
internal static class TableRowCellParser
{
    /// <summary>
    /// rowIndex feeds both the style lookups and every cell's CellPosition. sourcePath is the row's
    /// path and becomes the prefix of each cell's path. The walk and the cell parsing both append
    /// to diagnostics, and parseBlocks is the caller's block parser that each cell's content is
    /// handed to.
    /// </summary>
    internal static TableRow ParseRow(
        DocumentFormat.OpenXml.Wordprocessing.TableRow row,
        string sourcePath,
        int rowIndex,
        TableStyleContext context,
        List<Diagnostic> diagnostics,
        Func<OpenXmlElement, string, TableStyleParagraphContext, IReadOnlyList<DocumentBlock>> parseBlocks)
    {
        // The walk must come first, because GridBefore/GridAfter and each cell's start and end
        // columns and span come from it. Cells are then iterated from the walk's result rather
        // than from the row's raw children.
        var rowWalk = TableGridWalk.WalkRow(row, sourcePath, diagnostics);

        // Banding and structural first/last row arrive as tblLook flags (or a conditional-format
        // mask); the row's own w:tblHeader / w:cantSplit still override them.
        (bool? tableHeader, bool? cantSplit) =
            TableCellStyleResolver.ResolveRowStyleProperties(rowIndex, context);

        // The style results are passed in as fallbacks; an explicit w:cantSplit or w:tblHeader in
        // trPr still decides the final value.
        var rowProperties = ParseRowProperties(
            row.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.TableRowProperties>(),
            rowWalk.GridBefore, rowWalk.GridAfter, cantSplit, tableHeader);

        // Only the exception width and borders are read from w:tblPrEx here; anything else in it
        // is not copied onto the row.
        var exceptions = row.GetFirstChild<TablePropertyExceptions>();
        if (exceptions?.GetFirstChild<TableWidth>() is { } exceptionWidth)
        {
            // The record 'with' copy replaces just ExceptionPreferredWidth and keeps every value
            // ParseRowProperties set.
            rowProperties = rowProperties with
            {
                ExceptionPreferredWidth = TableValueReader.ParseWidth(
                    exceptionWidth.Width?.Value, OoxmlToken.RawText(exceptionWidth.Type)),
            };
        }
        // The borders are assigned only when the reader returns a non-null result, so
        // ExceptionBorders keeps its prior value otherwise.
        if (TableFormatReader.ReadTableBorders(
                exceptions?.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.TableBorders>(),
                context.ThemeColors) is { } exceptionBorders)
        {
            rowProperties = rowProperties with { ExceptionBorders = exceptionBorders };
        }

        var cells = new List<TableCell>();
        // Counts walked cells from zero, so the third cell yielded by the walk gets the path "<row
        // path>/tc[2]".
        var cellElementIndex = 0;
        foreach (var walked in rowWalk.Cells)
        {
            // Built from the row index, the walked column range and the row's gridAfter, and
            // shared by the style-paragraph and cell-property lookups for this cell.
            var position = new CellPosition(
                rowIndex, walked.StartColumn, walked.EndColumn, rowWalk.GridAfter);
            var cellPath = $"{sourcePath}/tc[{cellElementIndex++}]";
            cells.Add(ParseCell(
                walked.Cell,
                walked.Properties,
                cellPath,
                position,
                walked.GridSpan,
                context,
                diagnostics,
                parseBlocks));
        }

        return new TableRow(cells) { Properties = rowProperties, SourcePath = sourcePath };
    }

    private static TableRowProperties ParseRowProperties(
        DocumentFormat.OpenXml.Wordprocessing.TableRowProperties? properties, int gridBefore, int gridAfter,
        bool? cantSplitOverride, bool? isHeaderOverride)
    {
        // With no trPr, Default is copied only when an override is true. For example, tableHeader
        // true and cantSplit null give CantSplit false and IsHeader true. When neither override is
        // true, Default is returned unchanged.
        if (properties == null)
        {
            return cantSplitOverride == true || isHeaderOverride == true
                ? TableRowProperties.Default with
                {
                    CantSplit = cantSplitOverride ?? false,
                    IsHeader = isHeaderOverride ?? false,
                }
                : TableRowProperties.Default;
        }

        var widthBefore = properties.GetFirstChild<WidthBeforeTableRow>();
        var widthAfter = properties.GetFirstChild<WidthAfterTableRow>();
        var height = properties.GetFirstChild<TableRowHeight>();
        // Height falls back to 0 when w:trHeight is absent or its val doesn't parse, and
        // ParseHeightRule then reports Auto.
        return new TableRowProperties
        {
            GridBefore = gridBefore,
            WidthBefore = widthBefore == null
                ? null
                : TableValueReader.ParseWidth(widthBefore.Width?.Value, OoxmlToken.RawText(widthBefore.Type)),
            GridAfter = gridAfter,
            WidthAfter = widthAfter == null
                ? null
                : TableValueReader.ParseWidth(widthAfter.Width?.Value, OoxmlToken.RawText(widthAfter.Type)),
            Height = OoxmlMeasure.SignedTwipsOrUniversalToPoints(height?.Val?.InnerText) ?? 0,
            HeightRule = ParseHeightRule(height),
            CellSpacing = TableValueReader.ParseCellSpacing(
                properties.GetFirstChild<TableCellSpacing>()),
            // w:del as a direct row child is the tracked row-deletion marker (CT_TrPr).
            Deleted = properties.GetFirstChild<Deleted>() != null,
            // w:cantSplit / w:tblHeader may arrive as a tblLook mask (override non-null) rather
            // than an explicit element — an explicit w:val="0" still forces the property off.
            CantSplit = TableValueReader.ReadOptionalOnOffToggle(
                            properties.GetFirstChild<CantSplit>()) ?? cantSplitOverride ?? false,
            IsHeader = TableValueReader.ReadOptionalOnOffToggle(
                           properties.GetFirstChild<TableHeader>()) ?? isHeaderOverride ?? false,
            Hidden = TableValueReader.ReadOnOffToggle(properties.GetFirstChild<Hidden>()),
        };
    }

    /// <summary>
    /// The rule is chosen only when val parses. With val 300 and no hRule it is AtLeast,
    /// hRule="exact" gives Exact, and any unrecognised hRule token gives Auto.
    /// </summary>
    private static TableRowHeightRule ParseHeightRule(TableRowHeight? height)
    {
        // CT_Height requires val (ST_TwipsMeasure, which also admits negative lengths and
        // universal m/mm/cm/in/pt values); without it the row has no height rule, like hRule="auto".
        if (height == null ||
            OoxmlMeasure.SignedTwipsOrUniversalToPoints(height.Val?.InnerText) == null)
        {
            return TableRowHeightRule.Auto;
        }

        return OoxmlToken.RawText(height.HeightType) switch
        {
            "exact" => TableRowHeightRule.Exact,
            "auto" => TableRowHeightRule.Auto,
            "atLeast" or null => TableRowHeightRule.AtLeast,
            _ => TableRowHeightRule.Auto,
        };
    }

    /// <summary>
    /// The style paragraph context is resolved from the cell's position before its content is
    /// parsed. Content is parsed before the properties, so any diagnostics from the content are
    /// listed ahead of those from tcPr.
    /// </summary>
    private static TableCell ParseCell(
        DocumentFormat.OpenXml.Wordprocessing.TableCell cell,
        DocumentFormat.OpenXml.Wordprocessing.TableCellProperties? cellProperties,
        string sourcePath,
        CellPosition position,
        int gridSpan,
        TableStyleContext context,
        List<Diagnostic> diagnostics,
        Func<OpenXmlElement, string, TableStyleParagraphContext, IReadOnlyList<DocumentBlock>> parseBlocks)
    {
        // Conditional formatting overlays the table style for this cell's region.
        var paragraph = TableCellStyleResolver.ResolveCellStyleParagraph(position, context);
        var blocks = parseBlocks(cell, sourcePath, paragraph);
        return new TableCell(blocks)
        {
            Properties = ParseProperties(
                cellProperties, position, gridSpan, context, sourcePath, diagnostics),
            SourcePath = sourcePath,
        };
    }

    /// <summary>
    /// The style fill, borders, margins and vertical alignment are resolved first, because they
    /// apply whether or not the cell has a w:tcPr.
    /// </summary>
    private static TableCellProperties ParseProperties(
        DocumentFormat.OpenXml.Wordprocessing.TableCellProperties? properties,
        CellPosition position,
        int gridSpan,
        TableStyleContext context,
        string sourcePath,
        List<Diagnostic> diagnostics)
    {
        (string? styleFill, var styleBorders) =
            TableCellStyleResolver.ResolveCellStyleFormat(position, context);
        var (styleMargins, styleVerticalAlignment) =
            TableCellStyleResolver.ResolveCellStyleGeometry(position, context);
        // Without tcPr the style values are used directly, and vertical alignment falls back to
        // Default's when the style supplies none.
        if (properties == null)
        {
            return TableCellProperties.Default with
            {
                ShadingFillHex = styleFill,
                CellBorders = styleBorders,
                Margins = styleMargins,
                VerticalAlignment = styleVerticalAlignment ?? TableCellProperties.Default.VerticalAlignment,
            };
        }

        var shading = properties.GetFirstChild<Shading>();
        var ownFill = TableFormatReader.ReadShadingFill(shading, context.ThemeColors);
        var ownBorders = TableFormatReader.ReadCellBorders(properties.TableCellBorders, context.ThemeColors);
        // Both calls may append Info diagnostics under the cell's path before the properties
        // record is built.
        var textDirection = ParseTextDirection(properties, sourcePath, diagnostics);
        ReportUnsupportedCellFeatures(properties, sourcePath, diagnostics);

        // A w:cellDel marker tracks a deleted cell; the fill (including a conditional overlay's)
        // is then replaced by the deleted-cell tint.
        var deleted = properties.GetFirstChild<CellDeletion>() != null;
        // GridSpan comes from the grid walk, not from re-reading w:gridSpan here. Vertical
        // alignment falls from the cell's own value to the style's and then to the enum's default.
        return new TableCellProperties
        {
            GridSpan = gridSpan,
            VerticalMerge = ParseVerticalMerge(properties.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.VerticalMerge>()),
            HorizontalMerge = ParseHorizontalMerge(properties.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.HorizontalMerge>()),
            VerticalAlignment = TableFormatReader.ReadCellVerticalAlignment(
                                    properties.TableCellVerticalAlignment)
                                ?? styleVerticalAlignment
                                ?? default,
            PreferredWidth = properties.TableCellWidth is { } width
                ? TableValueReader.ParseWidth(width.Width?.Value, OoxmlToken.RawText(width.Type))
                : null,
            ShadingFillHex = deleted
                ? RevisionColors.DeletedCellFillHex
                : ownFill ?? (shading != null ? null : styleFill),
            Deleted = deleted,
            TextDirection = textDirection,
            // Overlay per edge: explicit own borders win, the conditional/base style fills the gaps.
            CellBorders = TableFormatReader.OverlayCellBorders(styleBorders, ownBorders),
            Margins = styleMargins.Overlay(TableFormatReader.ReadCellMargins(properties.TableCellMargin)),
            HideMark = TableValueReader.ReadOnOffToggle(properties.GetFirstChild<HideMark>()),
        };
    }

    /// <summary>
    /// Any element whose val is not "restart", including one with no val, counts as Continue. Only
    /// an absent element gives None.
    /// </summary>
    private static VerticalMerge ParseVerticalMerge(DocumentFormat.OpenXml.Wordprocessing.VerticalMerge? element) =>
        element == null
            ? VerticalMerge.None
            : OoxmlToken.RawText(element.Val) == "restart"
                ? VerticalMerge.Restart
                : VerticalMerge.Continue;

    /// <summary>
    /// Same mapping as ParseVerticalMerge: a present w:hMerge that isn't "restart" continues the
    /// merge from the cell to its left.
    /// </summary>
    private static HorizontalMerge ParseHorizontalMerge(DocumentFormat.OpenXml.Wordprocessing.HorizontalMerge? element) =>
        element == null
            ? HorizontalMerge.None
            : OoxmlToken.RawText(element.Val) == "restart"
                ? HorizontalMerge.Restart
                : HorizontalMerge.Continue;

    /// <summary>
    /// A missing or empty w:textDirection val maps to LeftToRightTopToBottom without a diagnostic.
    /// Only lrTb, btLr and tbRl have their own values, and any other token becomes Other.
    /// </summary>
    private static TableCellTextDirection ParseTextDirection(
        DocumentFormat.OpenXml.Wordprocessing.TableCellProperties properties, string sourcePath, List<Diagnostic> diagnostics)
    {
        var value = OoxmlToken.RawText(properties.TextDirection?.Val);
        if (string.IsNullOrEmpty(value))
        {
            return TableCellTextDirection.LeftToRightTopToBottom;
        }

        var direction = value switch
        {
            "lrTb" => TableCellTextDirection.LeftToRightTopToBottom,
            "btLr" => TableCellTextDirection.BottomToTopLeftToRight,
            "tbRl" => TableCellTextDirection.TopToBottomRightToLeft,
            _ => TableCellTextDirection.Other,
        };
        // Other still reaches the cell properties, and the diagnostic records the raw token so the
        // unsupported value can be seen.
        if (direction == TableCellTextDirection.Other)
        {
            diagnostics.Add(new Diagnostic(
                "table-cell-text-direction-unsupported",
                DiagnosticSeverity.Info,
                $"Table cell w:textDirection='{value}' is not laid out yet (only lrTb and the rotated " +
                "btLr/tbRl flows are supported); the cell is laid out left-to-right.",
                sourcePath));
        }

        return direction;
    }

    /// <summary>
    /// Only w:noWrap is checked, and a diagnostic is added only when its toggle reads as on. An
    /// element switched off adds nothing.
    /// </summary>
    private static void ReportUnsupportedCellFeatures(
        DocumentFormat.OpenXml.Wordprocessing.TableCellProperties properties, string sourcePath, List<Diagnostic> diagnostics)
    {
        // w:noWrap disables cell-content wrapping; it is not applied yet.
        if (TableValueReader.ReadOnOffToggle(properties.GetFirstChild<NoWrap>()))
        {
            diagnostics.Add(new Diagnostic(
                "table-cell-no-wrap-unsupported",
                DiagnosticSeverity.Info,
                "Table cell w:noWrap is not applied yet; the cell wraps its content normally.",
                sourcePath));
        }
    }
}
