using System.IO.Compression;
using System.Text;
using System.Security;
using System.Globalization;
using SkiaSharp;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>A title cell's text, width, strike-through, and font.</summary>
/// <param name="Text">The title text itself.</param>
/// <param name="Width">The width of the title's cell.</param>
/// <param name="Strike">Whether the title is struck through.</param>
/// <param name="Face">The title's font family and size.</param>
internal sealed record TitleCell(string Text, int Width, bool Strike, FrontMatterDocx.Face Face);


/// <summary>
/// Synthesises the fixed DOCX fragments a binder's front matter is made of: the index and the
/// title overlay pages. Both are built from the bound lines, the index layout, and the pack's labels.
/// </summary>
internal static class FrontMatterDocx
{
    /// <returns>
    /// One standalone DOCX: the index heading, then one table per page of `linesPerPage` with its header
    /// row repeated. Only the section properties when the pack has no index.
    /// </returns>
    public static byte[] Build(FrontMatterRequest request, PaperSize paper, IReadOnlyList<IndexLine> lines, Func<string, bool, double>? indexFont = null, TemplateNormalFont? normal = null)
    {
        var body = new StringBuilder();
        if (request.Index is { } index)
        {
            // A template's normal font, when given, takes precedence over the request's font and
            // body size.
            var face = ResolveNormal(request, normal);
            IndexContent(body, request, index, paper, lines, indexFont, face);
        }
        // The section properties always close the body, so even a pack without an index yields a
        // page of the right size.
        body.Append(SectionProperties(paper));

        return Package(body);
    }

    /// <returns>Every entry line's title, keyed by the line's entry id, rendered as the overlay
    /// would: its text, the description column's width, and its strike.</returns>
    internal static Dictionary<string, TitleCell> TitleCells(FrontMatterRequest request, PaperSize paper, IReadOnlyList<IndexLine> lines, Func<string, bool, double>? indexFont = null, TemplateNormalFont? normal = null)
    {
        if (request.Index is not { } index)
        {
            return new Dictionary<string, TitleCell>();
        }
        var (columns, widths, table) = Geometry(request, index, paper, lines, indexFont);
        // Columns always contains the description, so this index is never -1.
        var titleWidth = widths[columns.IndexOf(IndexColumn.Title)];
        var face = ResolveNormal(request, normal);
        // Group rows have no entry id and get no cell. A repeated entry id makes ToDictionary
        // throw.
        return lines.Where(l => l.EntryId != null)
            .ToDictionary(l => l.EntryId!,
                l => new TitleCell(
                    CellText(IndexColumn.Title, l, index, request.Labels),
                    titleWidth,
                    l.Mark == IndexMark.Struck && index.StruckOut == IndexStruckOut.LineThrough,
                    face),
                StringComparer.Ordinal);
    }

    private static Face ResolveNormal(FrontMatterRequest request, TemplateNormalFont? normal)
        => normal is not null ? new Face(normal.Family, normal.SizePt) : new Face(FontName(request.Font), request.BodySizePt);

    /// <returns>
    /// The given cells as one DOCX, one single-cell table per page.
    /// </returns>
    internal static byte[] Cells(PaperSize paper, IReadOnlyList<TitleCell> cells)
    {
        var body = new StringBuilder();
        for (var i = 0; i < cells.Count; i++)
        {
            if (i > 0)
            {
                // One page per cell.
                AppendBreak(body);
            }
            // Fixed layout at the cell's own width, so the text wraps at the width it was measured
            // for.
            body.Append("<w:tbl><w:tblPr><w:tblW w:w=\"").Append(cells[i].Width).Append("\" w:type=\"dxa\"/><w:tblLayout w:type=\"fixed\"/></w:tblPr>" +
                "<w:tblGrid><w:gridCol w:w=\"").Append(cells[i].Width).Append("\"/></w:tblGrid><w:tr><w:trPr><w:cantSplit/></w:trPr>");
            Cell(body, cells[i].Face, cells[i].Width, cells[i].Text, strike: cells[i].Strike);
            body.Append("</w:tr></w:tbl>");
        }
        body.Append(SectionProperties(paper));
        return Package(body);
    }

    /// <summary>
    /// An almost empty paragraph with an exact line height of 20 twips (1 point), so the break adds
    /// next to no height. It also keeps consecutive tables from sitting back to back.
    /// </summary>
    private static void AppendBreak(StringBuilder b)
        => b.Append("<w:p><w:pPr><w:pageBreakBefore/><w:spacing w:before=\"0\" w:after=\"0\" w:line=\"20\" w:lineRule=\"exact\"/></w:pPr></w:p>");

    private static byte[] Package(StringBuilder body)
    {
        var parts = new Dictionary<string, byte[]>
        {
            ["[Content_Types].xml"] = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                "<Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>"),
            ["_rels/.rels"] = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>"),
            ["word/document.xml"] = Encoding.UTF8.GetBytes($"<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>{body}</w:body></w:document>"),
        };
        return DocxPackage.Write(parts, CompressionLevel.Fastest);
    }

    private static string SectionProperties(PaperSize paper)
    {
        const int margin = 1280; // twips
        // Points to twips: a 595-point page is 11900 twips wide.
        return $"<w:sectPr><w:pgSz w:w=\"{(int)Math.Round(paper.Width * 20)}\" w:h=\"{(int)Math.Round(paper.Height * 20)}\"/>" +
            $"<w:pgMar w:top=\"{margin}\" w:right=\"{margin}\" w:bottom=\"{margin}\" w:left=\"{margin}\" w:header=\"0\" w:footer=\"0\" w:gutter=\"0\"/></w:sectPr>";
    }

    // ---- The index table ----

    private static void IndexContent(StringBuilder b, FrontMatterRequest request, IndexTemplate index, PaperSize paper, IReadOnlyList<IndexLine> rows, Func<string, bool, double>? indexFont, Face face)
    {
        // The heading: centred above the table, not in a table cell.
        Paragraph(b, face.Family, request.Labels.IndexHeading, "center", request.HeadingSizePt, bold: true);

        var (columns, widths, table) = Geometry(request, index, paper, rows, indexFont);

        var page = 0;
        foreach (var count in Pages(index.LinesPerPage, rows.Count))
        {
            if (page > 0)
            {
                AppendBreak(b);
            }
            WriteTable(b, request, face, index, columns, widths, table, rows.Skip(page).Take(count));
            page += count;
        }
    }

    /// <returns>The number of index tables (pages) the lines take; 0 when the pack has no index.</returns>
    public static int IndexTables(FrontMatterRequest request, int lines)
        => request.Index is { } index ? Pages(index.LinesPerPage, lines).Count() : 0;

    /// <summary>The line count per index page: all lines on one page when no per-page counts are given,
    /// otherwise the given counts with the final page holding whatever the others leave (at least 0).</summary>
    private static IEnumerable<int> Pages(IReadOnlyList<int>? linesPerPage, int lines)
    {
        if (linesPerPage is not { Count: > 0 } counts)
        {
            // With no counts or an empty list, every line goes on one page, as a single table even
            // when there are no lines.
            return [lines];
        }
        // This is a copy, so overwriting the last count leaves the template's list unchanged.
        var spread = counts.ToList();
        // The final configured count is ignored and replaced by whatever the earlier pages leave.
        // Counts [20, 25, 10] with 60 lines give [20, 25, 15]. With 30 lines the last becomes 0
        // and the earlier counts stay as given, so a page past the last line holds only the header
        // row.
        spread[^1] = Math.Max(0, lines - spread.Take(spread.Count - 1).Sum());
        return spread;
    }

    private static void WriteTable(StringBuilder b, FrontMatterRequest request, Face face, IndexTemplate index, List<IndexColumn> columns, List<int> widths, int table, IEnumerable<IndexLine> rows)
    {
        b.Append("<w:tbl><w:tblPr><w:tblW w:w=\"").Append(table).Append("\" w:type=\"dxa\"/><w:tblLayout w:type=\"fixed\"/></w:tblPr><w:tblGrid>");
        foreach (var width in widths)
        {
            b.Append("<w:gridCol w:w=\"").Append(width).Append("\"/>");
        }
        b.Append("</w:tblGrid>");

        // Repeats the header row if Word carries this table over onto a further page.
        b.Append("<w:tr><w:trPr><w:tblHeader/></w:trPr>");
        for (var c = 0; c < columns.Count; c++)
        {
            Cell(b, face, widths[c], request.Labels.Columns.GetValueOrDefault(columns[c], ""), bold: true, align: Align(columns[c]), titleRule: true);
        }
        b.Append("</w:tr>");

        foreach (var line in rows)
        {
            // A row is never split across pages.
            b.Append("<w:tr><w:trPr><w:cantSplit/></w:trPr>");
            if (line.EntryId == null)
            {
                // A group row is one bold cell spanning every column, as wide as the whole grid.
                Cell(b, face, widths.Sum(), line.Title, bold: true, align: "left", header: columns.Count);
            }
            else
            {
                for (var c = 0; c < columns.Count; c++)
                {
                    Cell(b, face, widths[c], CellText(columns[c], line, index, request.Labels),
                        strike: line.Mark == IndexMark.Struck && index.StruckOut == IndexStruckOut.LineThrough,
                        align: Align(columns[c]));
                }
            }
            b.Append("</w:tr>");
        }
        b.Append("</w:tbl>");
    }

    // ---- Columns and measurement ----

    /// <remarks>
    /// The template's columns without duplicates; the description column is inserted second when missing.
    /// </remarks>
    internal static List<IndexColumn> Columns(IndexTemplate index)
    {
        // Distinct keeps each column at its first position.
        var columns = index.Columns.Distinct().ToList();
        if (!columns.Contains(IndexColumn.Title))
        {
            // The description goes second, or first when the template lists no columns: [Tab,
            // Pages] becomes [Tab, Description, Pages].
            columns.Insert(Math.Min(1, columns.Count), IndexColumn.Title);
        }
        return columns;
    }

    private static (List<IndexColumn> Columns, List<int> Widths, int Table) Geometry(FrontMatterRequest request, IndexTemplate index, PaperSize paper, IReadOnlyList<IndexLine> lines, Func<string, bool, double>? indexFont)
    {
        var columns = Columns(index);
        // Paper width in points, less the two 64-point margins that SectionProperties sets (1280
        // twips each), converted to twips. A 595-point page gives 467 × 20 = 9340. Truncating
        // keeps the table from exceeding the text area.
        var table = (int)Math.Truncate((paper.Width - 128) * 20); // twentieths of a point
        indexFont ??= FontMeasure(request);
        var entries = lines.Where(l => l.EntryId != null).ToList();
        var needed = new List<double?>();
        // Every column except the description needs the widest of its entry cells (measured
        // regular) and its header label (measured bold). Group rows are left out because they span
        // the whole table. The description gets null, which leaves its width to
        // IndexColumns.Widths.
        needed.AddRange(columns.Select(c => c != IndexColumn.Title
            ? (double?)entries.Select(l => indexFont(CellText(c, l, index, request.Labels), false))
                .Append(indexFont(request.Labels.Columns.GetValueOrDefault(c, ""), true)).Max()
            : null));
        var widths = IndexColumns.Widths(needed, table).ToList();
        return (columns, widths, table);
    }

    private static Func<string, bool, double> FontMeasure(FrontMatterRequest request)
        => (text, bold) => IndexColumns.Need(text, request.Font, request.BodySizePt, bold, request.IndexWidths);

    /// <summary>
    /// Skia's advances in points, plus 2% and 2 points of padding.
    /// </summary>
    internal static Func<string, bool, double> FontMeasure(string family, double sizePt) => (text, bold) =>
    {
        using var typeface = SKTypeface.FromFamilyName(family, bold ? SKFontStyle.Bold : SKFontStyle.Normal);
        using var font = new SKFont(typeface, (float)sizePt);
        // A 100-point advance becomes 104 points.
        return font.MeasureText(text) * 1.02 + 2;
    };

    private static string Align(IndexColumn column) => column == IndexColumn.Pages ? "right" : "left";

    private static string CellText(IndexColumn column, IndexLine line, IndexTemplate index, FrontMatterLabels labels) => column switch
    {
        IndexColumn.Tab => line.Tab,
        IndexColumn.Date => line.Date,
        IndexColumn.Identifier => line.Identifier,
        IndexColumn.Pages => line.Pages,
        IndexColumn.Note => line.Note,
        IndexColumn.MainPage => line.MainPage,
        _ => DescriptionText(line, index, labels),
    };

    private static string DescriptionText(IndexLine line, IndexTemplate index, FrontMatterLabels labels) => line.Mark switch
    {
        IndexMark.Struck => index.StruckOut == IndexStruckOut.Note ? $"{line.Title} ({labels.StruckOut})" : line.Title,
        IndexMark.Withdrawn => $"{line.Title} ({labels.Withdrawn})",
        _ => line.Title,
    };

    // ---- DOCX parts ----

    /// <summary>A font and size.</summary>
    /// <param name="Family">The font's family name.</param>
    /// <param name="SizePt">The font's size, in points.</param>
    internal sealed record Face(string Family, double SizePt);

    private static void Cell(StringBuilder b, Face face, int width, string text, bool bold = false, bool strike = false, string align = "left", int header = 1, bool titleRule = false)
    {
        b.Append("<w:tc><w:tcPr><w:tcW w:w=\"").Append(width).Append("\" w:type=\"dxa\"/>");
        // A span of one column needs no gridSpan.
        if (header > 1)
        {
            b.Append("<w:gridSpan w:val=\"").Append(header).Append("\"/>");
        }
        if (titleRule) // the header row's lower border
        {
            b.Append("<w:tcBorders><w:bottom w:val=\"single\" w:sz=\"6\" w:space=\"0\" w:color=\"000000\"/></w:tcBorders>");
        }
        b.Append("</w:tcPr>");
        Paragraph(b, face.Family, text, align, face.SizePt, bold, strike);
        b.Append("</w:tc>");
    }

    private static void Paragraph(StringBuilder b, string family, string text, string align, double sizePt, bool bold = false, bool strike = false)
    {
        b.Append("<w:p><w:pPr>");
        b.Append("<w:spacing w:before=\"60\" w:after=\"120\"/><w:jc w:val=\"").Append(align).Append("\"/></w:pPr>");
        // Empty text gives a paragraph with no run. It keeps its spacing, so the cell still has
        // height.
        if (text.Length > 0)
        {
            b.Append("<w:r><w:rPr><w:rFonts w:ascii=\"").Append(SecurityElement.Escape(family)).Append("\" w:hAnsi=\"").Append(SecurityElement.Escape(family)).Append("\"/>");
            if (bold)
            {
                b.Append("<w:b/>");
            }
            if (strike)
            {
                b.Append("<w:strike/>");
            }
            // Word sizes are in half-points, so 10.5 pt becomes 21.
            var halfPoints = ((int)Math.Round(sizePt * 2)).ToString(CultureInfo.InvariantCulture);
            b.Append($"<w:sz w:val=\"{halfPoints}\"/></w:rPr><w:t xml:space=\"preserve\">{SecurityElement.Escape(text)}</w:t></w:r>");
        }
        b.Append("</w:p>");
    }

    /// <summary>The family a template font selects.</summary>
    internal static string FontName(TemplateFont font) => font switch
    {
        TemplateFont.Helvetica => "Arial",
        TemplateFont.Courier => "Courier New",
        _ => "Times New Roman",
    };
}
