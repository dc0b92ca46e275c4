/*
 * Turns a section's properties into the layout model's page setup, section break type, column
 * count and warnings. ParsePageSetup reads page size and margins itself and hands columns,
 * document grid, page borders and line and page numbering to private parsers. Each of those
 * parsers returns a fixed empty value (null for page borders) when its element is missing. Missing
 * attributes fall back to a value in twips, and Twips or TwipsText then converts it to points.
 * MapSectionStart and SectionColumnCount read one feature without building a page setup.
 * DiagnoseUnsupportedSectionFeatures only appends warnings to the caller's list, and no method
 * keeps state between calls.
 */
using System.Globalization;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Units;
using DocGrid = Lornetec.Docx.Layout.Model.DocGrid;
using LineNumberRestart = Lornetec.Docx.Layout.Model.LineNumberRestart;
using NumberFormat = Lornetec.Docx.Layout.Model.NumberFormat;
using PageBorders = Lornetec.Docx.Layout.Model.PageBorders;
using SectionBreakType = Lornetec.Docx.Layout.Model.SectionBreakType;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Reads a section's <c>w:sectPr</c> (§17.6): page size and margins, columns, document grid,
/// page borders, line and page numbering, and the section break type. A missing sectPr gives
/// Word's defaults (Letter, one-inch margins, half-inch header and footer distances).
/// </summary>
internal static class SectionParser
{
    public static PageSetup ParsePageSetup(SectionProperties? sectionProperties)
    {
        // Returning the preset here skips all child parsing, so a section without properties also
        // has no columns, grid, borders or numbering.
        if (sectionProperties is null)
        {
            return PageSetup.Letter;
        }

        var size = sectionProperties.GetFirstChild<PageSize>();
        var margin = sectionProperties.GetFirstChild<PageMargin>();
        // A twip is a twentieth of a point, so the fallback width of 12240 twips becomes 612
        // points and the height of 15840 becomes 792.
        double width = Twips(size?.Width?.Value, 12240);
        double height = Twips(size?.Height?.Value, 15840);
        // Each side is defaulted on its own, so a w:pgMar that gives only a left value still gets
        // 1440 twips (72 points) on the other three sides.
        double left = Twips(margin?.Left?.Value, 1440);
        double right = Twips(margin?.Right?.Value, 1440);
        // Top and bottom are signed: a negative value fixes the body edge whatever the header or
        // footer holds, and is kept as given.
        double top = Twips(margin?.Top?.Value, 1440);
        double bottom = Twips(margin?.Bottom?.Value, 1440);

        // Any w:vAlign value other than center, both or bottom, including an absent element, lays
        // the page out from the top.
        return new PageSetup(width, height, left, top, right, bottom)
        {
            HeaderDistance = Twips(margin?.Header?.Value, 720),
            FooterDistance = Twips(margin?.Footer?.Value, 720),
            GutterPoints = Twips(margin?.Gutter?.Value, 0),
            Columns = ParseColumns(sectionProperties.GetFirstChild<Columns>()),
            DocGrid = ParseDocGrid(sectionProperties.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.DocGrid>()),
            PageBorders = ParsePageBorders(sectionProperties.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.PageBorders>()),
            LineNumbering = ParseLineNumbering(sectionProperties.GetFirstChild<LineNumberType>()),
            PageNumbering = ParsePageNumbering(sectionProperties.GetFirstChild<PageNumberType>()),
            Bidi = IsOn(sectionProperties.GetFirstChild<BiDi>()),
            VerticalAlignment = sectionProperties.GetFirstChild<VerticalTextAlignmentOnPage>()?.Val?.InnerText switch
            {
                "center" => PageVerticalAlignment.Center,
                "both" => PageVerticalAlignment.Both,
                "bottom" => PageVerticalAlignment.Bottom,
                _ => PageVerticalAlignment.Top,
            },
        };
    }

    /// <summary>The section break type (<c>w:type</c>); nextPage when absent.</summary>
    public static SectionBreakType MapSectionStart(SectionProperties? sectionProperties) =>
        sectionProperties?.GetFirstChild<SectionType>()?.Val?.InnerText switch
        {
            "continuous" => SectionBreakType.Continuous,
            "evenPage" => SectionBreakType.EvenPage,
            "oddPage" => SectionBreakType.OddPage,
            "nextColumn" => SectionBreakType.NextColumn,
            _ => SectionBreakType.NextPage,
        };

    /// <summary>The number of text columns the section declares (at least 1).</summary>
    public static int SectionColumnCount(SectionProperties? sectionProperties) =>
        ParseColumns(sectionProperties?.GetFirstChild<Columns>()).Count;

    /// <summary>
    /// Reports the section features this engine lays out differently from Word: mirrored
    /// margins and a top gutter (document settings, reported with the first section), and a
    /// vertical text direction.
    /// </summary>
    public static void DiagnoseUnsupportedSectionFeatures(
        SectionProperties? sectionProperties,
        string sourcePath,
        bool isFirstSection,
        List<Diagnostic> diagnostics,
        bool documentMirrorMargins,
        bool documentGutterAtTop)
    {
        // Mirrored margins and a top gutter are document-wide settings, so they are only checked
        // for the first section and each warns at most once per document.
        if (isFirstSection && documentMirrorMargins)
        {
            diagnostics.Add(new Diagnostic("section-mirror-margins-unsupported", DiagnosticSeverity.Warning,
                "Mirrored margins are not applied; every page uses the left and right margins as declared.", sourcePath));
        }

        if (isFirstSection && documentGutterAtTop)
        {
            diagnostics.Add(new Diagnostic("section-gutter-at-top-unsupported", DiagnosticSeverity.Warning,
                "A top gutter is not applied; the gutter is added on the left.", sourcePath));
        }

        // A missing element or the two horizontal values give no warning; any other value produces
        // a warning that quotes the value.
        if (sectionProperties?.GetFirstChild<TextDirection>()?.Val?.InnerText is { } direction
            && direction is not ("lrTb" or "lr"))
        {
            diagnostics.Add(new Diagnostic("section-text-direction-unsupported", DiagnosticSeverity.Warning,
                $"Section text direction '{direction}' is not supported; the section is laid out left to right, top to bottom.",
                sourcePath));
        }
    }

    /// <summary>
    /// Equal-width columns share the text width (their width is left to layout as NaN);
    /// unequal columns take their declared widths and spacing.
    /// </summary>
    private static ColumnLayout ParseColumns(Columns? columns)
    {
        // ColumnLayout.Single is a shared preset that is returned without allocation.
        if (columns is null)
        {
            return ColumnLayout.Single;
        }

        // The separator line is only on when w:sep is explicitly true.
        bool separator = columns.Separator?.Value == true;
        double space = TwipsText(columns.Space?.Value, 720);
        var declared = columns.Elements<Column>().ToList();
        // Declared widths are only used when w:equalWidth is explicitly false and at least one
        // w:col exists. In that branch the section-level space is ignored, and each column's own
        // width and space default to 0.
        if (columns.EqualWidth?.Value == false && declared.Count > 0)
        {
            return new ColumnLayout(
                [.. declared.Select(column => new ColumnSpec(TwipsText(column.Width?.Value, 0), TwipsText(column.Space?.Value, 0)))],
                separator);
        }

        // A missing, zero or negative w:num gives one column. For example, w:num="3" with
        // w:space="720" gives three columns of NaN width with 36 points of spacing. A single
        // column that has a separator still gets a new layout, because it cannot use the preset.
        int count = Math.Max(1, (int)(columns.ColumnCount?.Value ?? 1));
        return count == 1 && !separator
            ? ColumnLayout.Single
            : new ColumnLayout([.. Enumerable.Range(0, count).Select(_ => new ColumnSpec(double.NaN, space))], separator);
    }

    private static DocGrid ParseDocGrid(DocumentFormat.OpenXml.Wordprocessing.DocGrid? grid)
    {
        if (grid is null)
        {
            return DocGrid.None;
        }

        // A missing w:type, or one not listed here, gives the default grid type.
        var type = grid.Type?.InnerText switch
        {
            "lines" => DocGridType.Lines,
            "linesAndChars" => DocGridType.LinesAndChars,
            "snapToChars" => DocGridType.SnapToChars,
            _ => DocGridType.Default,
        };
        // A missing w:linePitch gives a pitch of 0 points.
        return new DocGrid(type, Twips(grid.LinePitch?.Value, 0));
    }

    private static PageBorders? ParsePageBorders(DocumentFormat.OpenXml.Wordprocessing.PageBorders? borders)
    {
        if (borders is null)
        {
            // Null, not an empty border set, tells callers that the section has no page borders at
            // all.
            return null;
        }

        // The edges are passed in top, left, bottom, right order. Page-relative offset and back
        // z-order are only chosen on an exact match, and any other display value shows the border
        // on all pages.
        return new PageBorders(
            Edge(borders.TopBorder),
            Edge(borders.LeftBorder),
            Edge(borders.BottomBorder),
            Edge(borders.RightBorder),
            borders.OffsetFrom?.InnerText == "page" ? PageBorderOffsetFrom.Page : PageBorderOffsetFrom.Text,
            borders.Display?.InnerText switch
            {
                "firstPage" => PageBorderDisplay.FirstPage,
                "notFirstPage" => PageBorderDisplay.NotFirstPage,
                _ => PageBorderDisplay.AllPages,
            },
            borders.ZOrder?.InnerText == "back");
    }

    /// <summary>One page border edge: size in eighths of a point, space in points.</summary>
    private static PageBorderEdge? Edge(BorderType? border)
    {
        // A side with no element stays null, so no border is drawn on that edge.
        if (border is null)
        {
            return null;
        }

        // A color of "auto", or no color, becomes null so that no fixed color is set.
        string color = border.Color?.Value is { } value && value != "auto" ? value : null;
        // Size is in eighths of a point, so w:sz="4" gives 0.5 points. A missing w:val is read as
        // a single line, and space is passed through without conversion.
        return new PageBorderEdge(
            TableFormatReader.ClassifyBorderStyle(border.Val?.InnerText ?? "single"),
            UnitConversions.EighthPointsToPoints(border.Size?.Value ?? 0),
            border.Space?.Value ?? 0,
            color);
    }

    private static LineNumbering ParseLineNumbering(LineNumberType? numbering)
    {
        if (numbering is null)
        {
            return LineNumbering.None;
        }

        // One is added to w:start, so a missing start numbers from 1 and w:start="4" from 5. A
        // missing restart value restarts on each page. Distance stays null when absent, but a
        // value that cannot be parsed becomes 0.
        return new LineNumbering(
            numbering.CountBy?.Value ?? 0,
            (numbering.Start?.Value ?? 0) + 1,
            numbering.Restart?.InnerText switch
            {
                "newSection" => LineNumberRestart.NewSection,
                "continuous" => LineNumberRestart.Continuous,
                _ => LineNumberRestart.NewPage,
            },
            numbering.Distance?.Value is { } distance ? TwipsText(distance, 0) : null);
    }

    private static PageNumbering ParsePageNumbering(PageNumberType? numbering)
    {
        if (numbering is null)
        {
            return PageNumbering.None;
        }

        // An absent w:fmt stays null, which is different from an explicit "none". Unlisted formats
        // map to Unsupported.
        NumberFormat? format = numbering.Format?.InnerText switch
        {
            null => null,
            "decimal" => NumberFormat.Decimal,
            "upperRoman" => NumberFormat.UpperRoman,
            "lowerRoman" => NumberFormat.LowerRoman,
            "upperLetter" => NumberFormat.UpperLetter,
            "lowerLetter" => NumberFormat.LowerLetter,
            "decimalZero" => NumberFormat.DecimalZero,
            "ordinal" => NumberFormat.Ordinal,
            "cardinalText" => NumberFormat.CardinalText,
            "ordinalText" => NumberFormat.OrdinalText,
            "hex" => NumberFormat.Hex,
            "chicago" => NumberFormat.Chicago,
            "decimalFullWidth" => NumberFormat.DecimalFullWidth,
            "decimalEnclosedCircle" => NumberFormat.DecimalEnclosedCircle,
            "decimalEnclosedParen" => NumberFormat.DecimalEnclosedParen,
            "none" => NumberFormat.None,
            _ => NumberFormat.Unsupported,
        };
        // A missing w:start is kept as null rather than given a default.
        return new PageNumbering(format, numbering.Start?.Value);
    }

    /// <summary>
    /// A present element with no w:val counts as on. Only an explicit false value turns it off, and
    /// an absent element is off.
    /// </summary>
    private static bool IsOn(OnOffType? element) => element is not null && (element.Val is null || element.Val.Value);

    /// <summary>
    /// The fallback is given in twips and converted like a real value, so null with 1440 gives 72
    /// points.
    /// </summary>
    private static double Twips(double? twips, double fallback) =>
        UnitConversions.TwipsToPoints(twips ?? fallback);

    // Measures stored as text: twips, or a universal measure such as "0.5in".
    private static double TwipsText(string? value, double fallbackTwips) =>
        OoxmlMeasure.SignedTwipsOrUniversalToPoints(value) ?? UnitConversions.TwipsToPoints(fallbackTwips);
}
