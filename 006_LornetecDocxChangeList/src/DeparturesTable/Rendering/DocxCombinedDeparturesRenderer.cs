/*
 * Renders a combined departures table into a Word document built from a template. It opens the
 * template, switches the last section to landscape, and reads the template table into a header
 * row, a repeating data row and a row plan. The plan is projected onto the given column count, and
 * both rows are rebuilt with one percentage-width cell per projected column. The title, subtitle
 * and header texts are then filled in, and the data row is replaced by one composed clone per
 * aligned row. Review annotations become Word comments through one id allocator shared by all
 * rows, and the result is saved to the output path.
 */
using System.Globalization;
using Lornetec.Culture;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Comments;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering;

public class DocxCombinedDeparturesRenderer
{
    /// <summary>
    /// Fallback for a column whose file has no departure in the aligned row: all three lists are
    /// empty and the count is zero.
    /// </summary>
    private static readonly DocxDeparture EmptyDocxDeparture = new(
        Array.Empty<Paragraph>(),
        Array.Empty<Paragraph>(),
        Array.Empty<Paragraph>(),
        0
    );
    private readonly string _templateFilePath;

    public DocxCombinedDeparturesRenderer(string templateFilePath)
    {
        _templateFilePath = templateFilePath;
    }

    public void Render(
        IReadOnlyList<AlignedDocxDepartureRow> rows,
        IReadOnlyList<DepartureColumn> columns,
        string title,
        FilePath outputPath,
        IReadOnlyList<IReadOnlyList<CombinedDeparturesReviewAnnotation>>? rowAnnotations = null
    )
    {
        using DocxModel document = DocxModel.Open((FilePath)_templateFilePath);
        Body body = document.MainDocumentPart.Root.Body;
        UseLandscapePageForLastParagraph(body);
        (TableRow templateRow, TableRow deletedRow, CombinedRowPlan rowPlan) = CombinedTemplateTable.Read(
            body,
            r => r.Descendants<TableCell>().Select(c => WidthValue(c.Style.Properties.GetValueOrDefault<TcWidth>()?.Width.Width)).ToList()
        );
        // The projected list fixes the cell order that every later step indexes by position.
        IReadOnlyList<CombinedColumn> cols = rowPlan.Project(columns.Count);

        // Widths are anchored before any text is written because header and row population index
        // cells by position in the projected order. Cloning happens later, so every data row
        // inherits the anchored cells.
        AnchorCellWidths(templateRow, cols);
        AnchorCellWidths(deletedRow, cols);
        // The data row is passed so its paragraphs are skipped here and keep their placeholders
        // for ComposeRow.
        PopulateTitleAndSubtitle(body, deletedRow, title);
        PopulateDepartureHeader(templateRow, cols, columns);

        if (rows.Any())
        {
            // One allocator serves all rows, so comment ids never repeat across rows.
            CommentIdAllocator commentIdAllocator = new(document.MainDocumentPart.Comments.Comments);
            // Each row gets a fresh clone of the still-unfilled data row and a 1-based row number,
            // so three rows are numbered 1, 2 and 3. ToList builds every row before the data row
            // is replaced.
            deletedRow.ReplaceWith(rows.Select((row, i) => ComposeRow(
                (TableRow)deletedRow.Clone(),
                rowPlan,
                cols,
                row,
                i + 1,
                columns,
                RowAnnotations(rowAnnotations, i),
                commentIdAllocator
            )).ToList());
        }
        else
        {
            // With no rows the data row is removed and a notice paragraph is appended at the end
            // of the body.
            deletedRow.ReplaceWith(Array.Empty<TableRow>());
            body.Add(new Paragraph(new Text("No changes found.").ToEnumerable<Text>()));
        }

        document.Save(outputPath);
    }

    private static void AnchorCellWidths(TableRow row, IReadOnlyList<CombinedColumn> cols)
    {
        List<TableCell> cells = row.Descendants<TableCell>().ToList();
        // Builds one cell per projected column, cloned from the template cell it points at, so one
        // template cell may appear several times. For cells [A, B] and template indexes [0, 1, 1]
        // the row becomes [A', B', B'']. The clones are taken before the originals are removed.
        List<TableCell> anchored = cols.Select(column =>
        {
            TableCell fixedCell = (TableCell)cells[column.TemplateCell].Clone();
            SetCellWidthPct(fixedCell, column.WidthPct);
            return fixedCell;
        }).ToList();
        foreach (TableCell cell in cells)
        {
            cell.Remove();
        }
        row.Add(anchored);
    }

    private static void PopulateDepartureHeader(
        TableRow templateRow,
        IReadOnlyList<CombinedColumn> cols,
        IReadOnlyList<DepartureColumn> columns
    )
    {
        List<TableCell> cells = templateRow.Descendants<TableCell>().ToList();
        for (int positional = 0; positional < cols.Count; positional++)
        {
            CombinedColumn column = cols[positional];
            // Only primary columns tied to a file get header text; other cells keep the template's
            // text. cells[positional] lines up with cols because AnchorCellWidths rebuilt the row
            // in that order.
            if (column is { IsPrimary: true, FileIndex: { } fileIndex })
            {
                SetParagraphText(cells[positional].Element<Paragraph>(), new Paragraph(new Text(columns[fileIndex].Header!.ToString()!)));
            }
        }
    }

    private static IReadOnlyList<CombinedDeparturesReviewAnnotation> RowAnnotations(
        IReadOnlyList<IReadOnlyList<CombinedDeparturesReviewAnnotation>>? rowAnnotations,
        int i)
    {
        // A missing list, or one shorter than the row list, yields no annotations for the row
        // instead of an index error.
        if (rowAnnotations is null || i >= rowAnnotations.Count)
        {
            return Array.Empty<CombinedDeparturesReviewAnnotation>();
        }

        return rowAnnotations[i];
    }

    private static void UseLandscapePageForLastParagraph(Body body)
    {
        Paragraph? lastParagraph = body.Elements<Paragraph>().LastOrDefault();
        if (lastParagraph is null)
        {
            return;
        }

        PgSz landscape = new(16838, 11906, PageOrientation.Landscape, Code: null);

        // The landscape size is applied only when the last body paragraph already carries section
        // properties; otherwise nothing changes.
        Style<SectionProperties>? paragraphSectionStyle = lastParagraph.SectionStyle;
        if (paragraphSectionStyle is not null)
        {
            SectionProperties properties = paragraphSectionStyle.Properties.WithProperty(landscape);
            lastParagraph.SetSectionStyle(paragraphSectionStyle with { Properties = properties });
        }
    }

    private static void PopulateTitleAndSubtitle(Body body, TableRow templateRow, string title)
    {
        // Keys match case-insensitively: Title gets fixed text and Subtitle gets the caller's
        // title.
        Dictionary<string, string> replacements = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Title"] = Shared.DeparturesTable,
            ["Subtitle"] = title
        };
        HashSet<Paragraph> inCell = new(templateRow.Descendants<Paragraph>());
        // ToArray snapshots the paragraphs because SetParagraphText replaces them while the loop
        // runs.
        foreach (Paragraph paragraph in body.Descendants<Paragraph>().ToArray())
        {
            if (inCell.Contains(paragraph))
            {
                continue;
            }
            // A paragraph whose token text gives no expansion is left untouched.
            if (DeparturesHeaderText.Expand(DeparturesTemplateText.TokenText(paragraph), replacements) is {} expanded)
            {
                SetParagraphText(paragraph, new Paragraph(new Text(expanded)));
            }
        }
    }

    /// <summary>
    /// Formats the applicable review annotations of a row as paragraphs, prefixed with their column header.
    /// </summary>
    private static List<Paragraph> FormatAnnotations(
        IReadOnlyList<CombinedDeparturesReviewAnnotation>
        annotations,
        IReadOnlyList<DepartureColumn> columns)
    {
        List<Paragraph> result = new();

        foreach (CombinedDeparturesReviewAnnotation annotation in annotations)
        {
            string text = DepartureAnnotationFormatter.StatusAndNote(annotation);
            // This uses the same filter as AddReviewAnnotations, so the listed text and the
            // attached comments cover the same annotations.
            if (text.Length == 0 || !annotation.AppliesTo(columns))
            {
                continue;
            }

            // The column is matched by Index, not by position. A missing or empty header leaves
            // the text unprefixed; otherwise header "Dep 2" and text "Rejected" give "Dep 2:
            // Rejected".
            string? columnHeader = columns.FirstOrDefault(c => c.Index == annotation.ColumnIndex)?.Header!.ToString();
            string label = string.IsNullOrEmpty(columnHeader) ? text : $"{columnHeader}: {text}";
            result.Add(new Paragraph(new Text(label)));
        }

        // With nothing to show, a single empty paragraph is returned instead of an empty list.
        return result.Count > 0 ? result : new List<Paragraph> { new(new Text("")) };
    }

    private static TableRow ComposeRow(
        TableRow row,
        CombinedRowPlan plan,
        IReadOnlyList<CombinedColumn> columns,
        AlignedDocxDepartureRow aligned,
        int rowNumber,
        IReadOnlyList<DepartureColumn> columnMeta,
        IReadOnlyList<CombinedDeparturesReviewAnnotation> rowAnnotations,
        CommentIdAllocator commentIdAllocator)
    {
        List<TableCell> cells = row.Descendants<TableCell>().ToList();

        // Fallback for columns without a file: it carries the row's section reference and, as its
        // third value, the formatted annotations.
        DocxDeparture empty = new(aligned.SectionReference, Array.Empty<Paragraph>(), FormatAnnotations(rowAnnotations, columnMeta), 0);
        // Pairs each projected column, at position cell, with every plan placement for its
        // template cell, and picks that placement's paragraph in this row's cell.
        IEnumerable<(Paragraph paragraph, DocxDeparture departure, IReadOnlyList<Utilities.NetStandard.Text.TemplateSegment> template)>
            placements = columns
                .SelectMany((column, cell) => plan.Placements
                    .Where(placement => placement.CellIndex == column.TemplateCell)
                    .Select(placement => (
                        paragraph: cells[cell].Elements<Paragraph>().ElementAt(placement.ParagraphIndex),
                        departure: DepartureForColumn(column, columnMeta, aligned, empty),
                        template: placement.Segments
                    )));
        // ToList resolves every target paragraph first. Replacing paragraphs inside the loop would
        // otherwise shift the ElementAt lookups for later placements in the same cell.
        foreach ((Paragraph paragraph, DocxDeparture departure, IReadOnlyList<Utilities.NetStandard.Text.TemplateSegment> template) in placements.ToList())
        {
            List<Paragraph> composed = DeparturesCellComposer.Compose(template, departure, rowNumber);
            // An empty composition becomes one blank paragraph, because SetParagraphText ignores
            // an empty list and would leave the template paragraph in place.
            SetParagraphText(paragraph, composed.Count > 0 ? composed : [new Paragraph()]);
        }

        // Runs after the text is set so the comment ranges wrap the final paragraphs.
        AddReviewAnnotations(cells, columns, columnMeta, rowAnnotations, commentIdAllocator);

        return row;
    }

    /// <summary>
    /// Picks the departure shown in a column, with its comments appended to its paragraphs.
    /// Columns without a file get the fallback departure.
    /// </summary>
    private static DocxDeparture DepartureForColumn(
        CombinedColumn column,
        IReadOnlyList<DepartureColumn> columnMeta,
        AlignedDocxDepartureRow aligned,
        DocxDeparture deletedDocxDeparture)
    {
        if (!column.FileIndex.HasValue)
        {
            return deletedDocxDeparture;
        }

        int file = column.FileIndex.Value;
        // FileIndex is a position in columnMeta, while ByColumn is keyed by that column's Index.
        if (!aligned.ByColumn.TryGetValue(columnMeta[file].Index, out DocxDeparture? departure))
        {
            return EmptyDocxDeparture;
        }

        // Returns a copy whose paragraph list is the departure's paragraphs followed by its
        // comments; the aligned departure keeps its own lists.
        return departure with { Paragraphs = [.. departure.Paragraphs, .. departure.Comments] };
    }

    /// <summary>
    /// Attaches each applicable review annotation as a Word comment to the cell of its column,
    /// or to the last cell when the column is not shown.
    /// </summary>
    private static void AddReviewAnnotations(
        IReadOnlyList<TableCell> cells,
        IReadOnlyList<CombinedColumn> cols,
        IReadOnlyList<DepartureColumn> columnMeta,
        IReadOnlyList<CombinedDeparturesReviewAnnotation> rowAnnotations,
        CommentIdAllocator commentIdAllocator)
    {
        foreach (CombinedDeparturesReviewAnnotation annotation in rowAnnotations)
        {
            string text = DepartureAnnotationFormatter.StatusAndNote(annotation);

            if (text.Length == 0 || !annotation.AppliesTo(columnMeta))
            {
                continue;
            }

            // Position of the annotation's column in columnMeta, or null when no column has its
            // Index.
            int? columnPosition = columnMeta
                .Select((column, pos) => (column, pos))
                .Where(x => x.column.Index == annotation.ColumnIndex)
                .Select(x => (int?)x.pos)
                .FirstOrDefault();

            // A found position is mapped to the cell of its primary combined column; otherwise the
            // comment goes on the row's last cell.
            TableCell targetCell = columnPosition is { } position
                ? cells[CombinedRowPlan.PrimaryColumnOf(cols, position)]
                : cells[^1];

            commentIdAllocator.AddComment(targetCell, text);
        }
    }

    private static double? WidthValue(IMeasureOrPercent? width)
    {
        // Turns a template cell width into a number for CombinedTemplateTable.Read. Decimals pass
        // through, percentages are multiplied by 50 (20 gives 1000), measures become twips, and
        // anything else is null.
        return width switch
        {
            MeasureOrPercent.Decimal value => value.Value,
            MeasureOrPercent.Percent percent => percent.Value * 50d,
            MeasureOrPercent.Measure measure => measure.ToTwips(),
            _ => null
        };
    }

    private static void SetCellWidthPct(TableCell cell, double pct)
    {
        // Replaces any existing width on the cell with a percentage-typed width and keeps the
        // other cell properties.
        TcWidth replacement = new(new TableWidth(new MeasureOrPercent.Percent(pct), TableWidthType.Pct));
        cell.Style = cell.Style with { Properties = cell.Style.Properties.WithProperty(replacement) };
    }

    private static void SetParagraphText(Paragraph paragraph, Paragraph replacement)
    {
        SetParagraphText(paragraph, new List<Paragraph> { replacement });
    }

    private static void SetParagraphText(Paragraph paragraph, List<Paragraph> replacements)
    {
        // A null or empty list leaves the paragraph unchanged.
        if (replacements.IsNullOrEmpty())
        {
            return;
        }

        // The template paragraph's style and the style of its first text run are captured before
        // the paragraph is swapped out, so the replacements are formatted like the paragraph they
        // replace.
        Style<ParagraphProperties> paragraphStyle = paragraph.Style;
        Style<RunProperties>? runStyle = paragraph.Elements<Text>().FirstOrDefault()?.Style;
        List<Paragraph> styled = replacements.Select(p => ApplyTemplateStyle(p, paragraphStyle, runStyle)).ToList();
        paragraph.ReplaceWith(styled);
    }

    private static Paragraph ApplyTemplateStyle(
        Paragraph paragraph,
        Style<ParagraphProperties> paragraphStyle,
        Style<RunProperties>? runStyle)
    {
        // The template style is the base, and the replacement's own properties are applied onto
        // it.
        paragraph.SetStyle(paragraphStyle.WithProperties<StyleProperty>(paragraph.Style.Properties));
        // If the template paragraph had no text run, the runs keep only their own style.
        if (runStyle is null)
        {
            return paragraph;
        }

        foreach (IStyledRunContent run in paragraph.Elements<IStyledRunContent>())
        {
            run.SetStyle(runStyle.WithProperties<StyleProperty>(run.Style.Properties));
        }

        return paragraph;
    }

    /// <summary>
    /// Hands out unique comment Ids and attaches Word comments to a rendered table cell's paragraphs.
    /// Seeded past the highest id already in the collection, so existing comments never collide.
    /// </summary>
    private sealed class CommentIdAllocator
    {
        private readonly CommentCollection _comments;
        private int _nextId;

        public CommentIdAllocator(CommentCollection comments)
        {
            _comments = comments;
            // Non-numeric ids count as 0, and an empty collection starts at 1. Ids "3", "x" and
            // "7" start allocation at 8.
            _nextId = comments
                .Select(c => int.TryParse(c.CommentId.Id, out int id) ? id : 0)
                .DefaultIfEmpty(0)
                .Max() + 1;
        }

        public void AddComment(TableCell cell, string text)
        {
            List<Paragraph> paragraphs = cell.Descendants<Paragraph>().ToList();
            // A cell with no paragraph gets no comment and uses up no id.
            if (paragraphs.Count == 0)
            {
                return;
            }

            CommentId id = new(_nextId.IntToStr());
            _nextId++;
            // The range starts before the first paragraph's content and ends, followed by the
            // reference mark, after the last paragraph's content, so the comment spans the whole
            // cell.
            paragraphs[0].AddFirst(new CommentRangeStart(id, null));
            Paragraph lastParagraph = paragraphs[^1];
            lastParagraph.Add(new CommentRangeEnd(id, null));
            lastParagraph.Add(new CommentReference(id));
            // The timestamp is the current UTC time, formatted with the invariant culture and a
            // trailing Z.
            _comments.Add(CommentLegacy.Create(id, "Lornetec", DateTime.UtcNow.ToString(@"yyyy-MM-dd\THH:mm:ss\Z", CultureInfo.InvariantCulture), "DR", new CommentContent(new[] { new Paragraph(new Text(text)) })));
        }
    }
}
