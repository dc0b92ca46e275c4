/*
 * Converts a WordprocessingML table into a TableModel. It reads the grid column widths and
 * resolves the table style, with any direct band sizes applied on top. It then flattens rows that
 * are wrapped in row-level content controls or custom XML and builds one style context from the
 * whole row set. Each row goes through TableRowCellParser, which receives the caller's parseBlocks
 * callback for cell content. Problems found in the markup are added to the caller's diagnostics
 * list instead of stopping the parse.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Units;
using TableGrid = Lornetec.Docx.Layout.Model.TableGrid;
using TableProperties = DocumentFormat.OpenXml.Wordprocessing.TableProperties;
using TableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;

namespace Lornetec.Docx.Layout.Parsing;

internal static class TableParser
{
    /// <summary>
    /// Steps run in a fixed order: the style and grid are resolved first, then the flattened rows,
    /// because BuildStyleContext needs all of them before any row is parsed. Row paths count
    /// flattened rows, not direct children. For example, one plain row followed by an sdt holding
    /// two rows gives tr[0], tr[1] and tr[2].
    /// </summary>
    public static TableModel Parse(
        Table               table,
        string              sourcePath,
        List<Diagnostic>    diagnostics,
        StyleResolver       styleResolver,
        Func<OpenXmlElement, string, TableStyleParagraphContext,
             IReadOnlyList<DocumentBlock>> parseBlocks)
    {
        ArgumentNullException.ThrowIfNull(table);
        ArgumentException.ThrowIfNullOrWhiteSpace(sourcePath);
        ArgumentNullException.ThrowIfNull(diagnostics);
        ArgumentNullException.ThrowIfNull(styleResolver);
        ArgumentNullException.ThrowIfNull(parseBlocks);

        TableProperties? tblPr = table.GetFirstChild<TableProperties>();
        TableGrid        grid  = ParseGrid(table.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.TableGrid>(), sourcePath, diagnostics);

        // === Style resolution ===
        string? rawStyleId = tblPr?.GetFirstChild<TableStyle>()?.Val?.Value;
        TableStyleDefinition? style = styleResolver.ResolveTableStyle(rawStyleId);
        // Direct tblStyleRow/tblStyleCol band sizes override the style's defaults.
        if (style is not null)
            style = TablePropertiesParser.ApplyDirectBandSizes(style, tblPr);
        TableLook        look    = TableLook.Decode(tblPr?.TableLook);
        ThemeColors      theme   = styleResolver.ThemeColors;

        // Emit one diagnostic when the table names a style that doesn't resolve; a missing
        // style means no style formatting is applied.
        if (!string.IsNullOrEmpty(rawStyleId) && style is null)
        {
            diagnostics.Add(new Diagnostic(
                "table-style-unresolved", DiagnosticSeverity.Warning,
                $"Table references style '{rawStyleId}' which is not a table style in styles.xml; "
                + "no style formatting applied.",
                $"{sourcePath}/tblPr/tblStyle"));
        }

        // Direct table-level shading wins over the table style's own fill.
        string? tableFill = TableFormatReader.ReadShadingFill(tblPr?.GetFirstChild<Shading>(), theme);
        // If there is no direct shading fill, the style's base fill is used; with neither,
        // tableFill stays null.
        tableFill ??= style?.Base.TableShadingFillHex;

        // Materialise the flattened rows so the style context and row parsing share them.
        var flattened = FlattenRows(table, sourcePath, diagnostics).ToList();

        TableStyleContext styleContext = TableCellStyleResolver.BuildStyleContext(
            style, look, flattened, grid, theme);

        // Style diagnostics are reported only for a resolved style; an unresolved name already
        // produced its single warning above.
        if (style is not null)
            TableCellStyleResolver.ReportStyleDiagnostics(style, diagnostics, sourcePath);

        var parsedRows = new List<Lornetec.Docx.Layout.Model.TableRow>(flattened.Count);
        for (int i = 0; i < flattened.Count; i++)
        {
            string rowPath = $"{sourcePath}/tr[{i}]";
            parsedRows.Add(TableRowCellParser.ParseRow(flattened[i], rowPath, i,
                                                       styleContext, diagnostics, parseBlocks));
        }

        // The with expression replaces whatever TableShadingFillHex ParseTableProperties computed
        // with tableFill.
        var model = new TableModel(parsedRows)
        {
            Grid = grid,
            // The table-level cascade described above (direct shading over the style's own fill).
            Properties = TablePropertiesParser.ParseTableProperties(tblPr, rawStyleId, style, sourcePath, diagnostics, theme,
                                                  styleResolver.HasDefaultTableStyle) with { TableShadingFillHex = tableFill },
            SourcePath = sourcePath
        };
        return model;
    }

    /// <summary>
    /// A lazy iterator that yields rows in document order: direct rows, then rows unwrapped from
    /// SdtRow and CustomXmlRow. tblPr and tblGrid are skipped without a diagnostic, as are misc
    /// nodes and contentless markers. Any other child is reported and dropped.
    /// </summary>
    private static IEnumerable<TableRow> FlattenRows(Table table, string sourcePath = "", List<Lornetec.Docx.Layout.Model.Diagnostic>? diagnostics = null)
    {
        // sdtIndex counts SdtRow elements only and advances on both the empty and non-empty paths,
        // so each sdt gets its own index. unsupportedIndex is shared across all local names, so
        // two different unsupported elements get [0] and [1].
        int sdtIndex = 0;
        int unsupportedIndex = 0;
        foreach (var el in table.ChildElements)
        {
            if (el is TableRow tr)
                yield return tr;
            else if (el is SdtRow srow)
            {
                var collector = new List<TableRow>();
                CollectRows(srow, collector);
                if (collector.Count == 0)
                {
                    diagnostics?.Add(new Lornetec.Docx.Layout.Model.Diagnostic(
                        "content-control-empty",
                        Lornetec.Docx.Layout.Model.DiagnosticSeverity.Info,
                        "A table-row content control did not contain any table rows.",
                        $"{sourcePath}/sdt[{sdtIndex++}]"));
                    continue;
                }
                sdtIndex++;
                foreach (var rr in collector)
                    yield return rr;
            }
            else if (el is CustomXmlRow crow)
            {
                // Unlike SdtRow, a CustomXmlRow that yields no rows is skipped without a
                // diagnostic.
                var collector = new List<TableRow>();
                CollectRows(crow, collector);
                foreach (var rr in collector)
                    yield return rr;
            }
            else if (el is TableProperties || el is DocumentFormat.OpenXml.Wordprocessing.TableGrid)
            {
            }
            else if (el is not OpenXmlMiscNode && !OoxmlMarkup.IsContentlessMarker(el))
            {
                diagnostics?.Add(new Lornetec.Docx.Layout.Model.Diagnostic(
                    "table-content-unsupported",
                    Lornetec.Docx.Layout.Model.DiagnosticSeverity.Warning,
                    $"Unsupported table content '{el.LocalName}' was dropped.",
                    $"{sourcePath}/{el.LocalName}[{unsupportedIndex++}]"));
            }
        }
    }

    /// <summary>
    /// Appends rows to the shared list recursively, descending through nested SdtRow and
    /// CustomXmlRow wrappers to any depth. Other children are ignored.
    /// </summary>
    private static void CollectRows(OpenXmlElement element, List<TableRow> rows)
    {
        // SdtRow flattening: descend into the SdtContentRow.
        OpenXmlElement? contentRows = element is SdtRow sr
            ? sr.GetFirstChild<SdtContentRow>()
            : element;

        // An SdtRow without an SdtContentRow contributes no rows; the caller then reports it as
        // empty.
        if (contentRows is null) return;

        foreach (var child in contentRows.ChildElements)
        {
            if (child is TableRow r) rows.Add(r);
            else if (child is SdtRow || child is CustomXmlRow) CollectRows(child, rows);
        }
    }

    /// <summary>
    /// Returns TableGrid.Empty when there is no tblGrid. Otherwise each gridCol is converted to
    /// points in order. i advances even for dropped columns, so the diagnostic path names the
    /// column's original position. For example, if the second of three columns is unparsable, the
    /// widths list holds two entries and the warning points at gridCol[1].
    /// </summary>
    private static TableGrid ParseGrid(DocumentFormat.OpenXml.Wordprocessing.TableGrid? grid, string sourcePath, List<Lornetec.Docx.Layout.Model.Diagnostic> diagnostics)
    {
        if (grid is null)
            return TableGrid.Empty;
        var widths = new List<double>();
        int i = 0;
        foreach (GridColumn col in grid.Elements<GridColumn>())
        {
            double? width = OoxmlMeasure.SignedTwipsOrUniversalToPoints(col.Width?.InnerText);
            if (width.HasValue)
                widths.Add(width.GetValueOrDefault());
            else
                diagnostics.Add(new Lornetec.Docx.Layout.Model.Diagnostic(
                    "table-grid-column-unparsable", Lornetec.Docx.Layout.Model.DiagnosticSeverity.Warning,
                    "A w:gridCol has a missing or unparsable w:w ('" + col.Width?.Value + "') and was dropped; subsequent grid columns shift left by one.",
                    $"{sourcePath}/tblGrid/gridCol[{i}]"));
            i++;
        }
        return new TableGrid(widths);
    }

}
