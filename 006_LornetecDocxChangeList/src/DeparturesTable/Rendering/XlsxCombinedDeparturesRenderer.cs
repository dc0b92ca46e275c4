using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aspose.Cells;
using Color = System.Drawing.Color;
using Lornetec.Aspose.Cells;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;
using Lornetec.Utilities.NetStandard.Files;
using AsposeSaveFormat = Aspose.Cells.SaveFormat;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering;

/// <summary>
/// Render a combined set of departure tables into a single xlsx sheet, guided by a
/// <see cref="XlsxCombinedTemplate"/> and its <see cref="CombinedRowPlan"/>.
///
/// Cells hold the rendered template text; a cell whose value is a lone integer scalar is
/// written as a number. Formatted runs keep their bold, strikethrough, underline and color,
/// and annotations become cell comments.
/// </summary>
public class XlsxCombinedDeparturesRenderer
{
    private readonly CellsActivator _cellsActivator;
    private static readonly XlsxDeparture Blank =
        new(string.Empty, XlsxRichText.Empty, Comments: null, Page: 0);

    public XlsxCombinedDeparturesRenderer(CellsActivator cellsActivator)
    {
        _cellsActivator = cellsActivator;
    }

    /// <param name="rowAnnotations">
    /// One annotation list per output row, aligned with <paramref name="rows"/>. Rows beyond
    /// the end of this list get no annotations.
    /// </param>
    public void Export(
        FilePath templateFilePath,
        IReadOnlyList<AlignedXlsxDepartureRow> rows,
        IReadOnlyList<DepartureColumn> columns,
        FilePath outputPath,
        IReadOnlyList<IReadOnlyList<CombinedDeparturesReviewAnnotation>>? rowAnnotations = null)
    {
        // This runs before any Workbook is created, so that Aspose.Cells is activated before it is
        // used.
        _cellsActivator.Activate();

        var template = XlsxCombinedTemplate.Read(templateFilePath);
        // Project expands the template plan to the number of source files. Each plan entry becomes
        // one sheet column.
        IReadOnlyList<CombinedColumn> plan = template.Plan.Project(columns.Count);

        var workbook = new Workbook();
        Worksheet sheet = workbook.Worksheets[0];
        sheet.Name = "Departures";

        WriteHeaderRow(sheet, template, plan, columns);

        for (var r = 0; r < rows.Count; r++)
        {
            // Rows past the end of the annotation list get an empty list, so no notes and no
            // comments.
            IReadOnlyList<CombinedDeparturesReviewAnnotation> annotations = rowAnnotations is not null && r < rowAnnotations.Count
                ? rowAnnotations[r]
                : [];
            // Row 0 holds the header, so data row r is written to sheet row r + 1, and that same
            // number is passed on as its paragraph index.
            WriteRow(sheet, r + 1, rows[r], template, plan, columns, paragraphIndex: r + 1, annotations);
        }

        FormatColumns(sheet, plan.Count);
        workbook.Save((string)outputPath, AsposeSaveFormat.Xlsx);
    }

    private static void WriteHeaderRow(
        Worksheet sheet,
        XlsxCombinedTemplate template,
        IReadOnlyList<CombinedColumn> plan,
        IReadOnlyList<DepartureColumn> columns)
    {
        var headerStyle = new CellsFactory().CreateStyle();
        headerStyle.Font.IsBold = true;
        headerStyle.ForegroundColor = Color.FromArgb(220, 230, 241);
        headerStyle.Pattern = BackgroundType.Solid;
        headerStyle.HorizontalAlignment = TextAlignmentType.Center;

        for (var c = 0; c < plan.Count; c++)
        {
            // A primary column with a source file takes that file's own header; every other
            // column takes the template's header text.
            string header = plan[c] is { IsPrimary: true, FileIndex: { } fileIndex }
                ? columns[fileIndex].Header.ToString()
                : template.HeaderText(plan[c].TemplateCell);

            Cell cell = sheet.Cells[0, c];
            cell.PutValue(header);
            cell.SetStyle(headerStyle);
        }
    }

    private static void WriteRow(
        Worksheet sheet,
        int rowIndex,
        AlignedXlsxDepartureRow row,
        XlsxCombinedTemplate template,
        IReadOnlyList<CombinedColumn> plan,
        IReadOnlyList<DepartureColumn> columns,
        int paragraphIndex,
        IReadOnlyList<CombinedDeparturesReviewAnnotation> annotations)
    {
        // This row-level departure goes to columns with no source file. It carries the section
        // reference and the row's annotation text as its paragraphs, so template cells bound to
        // those columns show them.
        var emptyRow = new XlsxDeparture(
            SectionReferenceText: TruncatedForCell(row.SectionReferenceText),
            Paragraphs: XlsxRichText.Plain(CommentText(annotations, columns)),
            Page: 0);

        for (var c = 0; c < plan.Count; c++)
        {
            Cell cell = sheet.Cells[rowIndex, c];
            XlsxDeparture departure = DepartureFor(plan[c], columns, row, emptyRow);

            // A cell whose entire value is one scalar is written on its own, as a number when
            // it parses as an integer. Anything else is written as the composed rich text.
            if (template.LoneScalar(plan[c].TemplateCell) is { Scalar: { } scalarFor })
            {
                string text = scalarFor(XlsxDepartureValues.Summary(departure, paragraphIndex));
                // NumberStyles.None accepts digits only: a sign, surrounding spaces or a thousands
                // separator keep the value as text. Values beyond int range also fail to parse and
                // stay as text.
                if (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var number))
                {
                    cell.PutValue(number);
                }
                else
                {
                    cell.PutValue(text);
                }
            }
            else
            {
                PutText(cell, template.Compose(plan[c].TemplateCell, departure, paragraphIndex));
            }

            // The style is read back from the cell so that anything PutValue set is kept; wrapping
            // and top alignment are then added on top.
            Style style = cell.GetStyle();
            style.IsTextWrapped = true;
            style.VerticalAlignment = TextAlignmentType.Top;
            cell.SetStyle(style);
        }

        AddCommentMarkers(sheet, rowIndex, plan, columns, annotations);
    }

    private static XlsxDeparture DepartureFor(CombinedColumn column, IReadOnlyList<DepartureColumn> columns, AlignedXlsxDepartureRow row, XlsxDeparture blank)
    {
        // A column with no source file takes the row's blank departure; a column whose file
        // has no departure on this row is left empty. Otherwise the departure's comments are
        // appended to its paragraphs.
        if (column.FileIndex is not { } fileIndex)
        {
            return blank;
        }

        // A file with no departure on this row gets the shared static Blank, not the row-level
        // departure, so it shows neither the reference nor the notes.
        return row.ByColumn.TryGetValue(columns[fileIndex].Index, out XlsxDeparture value)
            ? value with { Paragraphs = XlsxRichText.Join("\n\n", new[] { value.Paragraphs, value.Comments ?? XlsxRichText.Empty }) }
            : Blank;
    }

    private static string CommentText(IReadOnlyList<CombinedDeparturesReviewAnnotation> annotations, IReadOnlyList<DepartureColumn> columns)
    {
        var lines = new List<string>();
        foreach (CombinedDeparturesReviewAnnotation annotation in annotations)
        {
            // The same filter is used in AddCommentMarkers, so the notes in the cell text and the
            // notes in the comments come from the same annotations.
            string text = DepartureAnnotationFormatter.StatusAndNote(annotation);
            // Annotations without text, or that do not apply to these columns, are skipped.
            if (text.Length == 0 || !annotation.AppliesTo(columns))
            {
                continue;
            }

            int position = PositionOf(columns, annotation.ColumnIndex);
            string? subject = position >= 0 ? columns[position].Header.ToString() : null;
            // When the annotated column is not among these columns, or has an empty header, the
            // note is written without a prefix.
            lines.Add(string.IsNullOrEmpty(subject) ? text : $"{subject}: {text}");
        }

        // For no annotations this returns an empty string, so the blank departure's paragraphs are
        // empty.
        return string.Join('\n', lines);
    }

    /// <summary>
    /// Annotations become cell comments, anchored to the primary column of the annotated
    /// column, or to the last column when the annotated column is not found.
    /// </summary>
    private static void AddCommentMarkers(
        Worksheet sheet,
        int rowIndex,
        IReadOnlyList<CombinedColumn> plan,
        IReadOnlyList<DepartureColumn> columns,
        IReadOnlyList<CombinedDeparturesReviewAnnotation> annotations)
    {
        foreach (CombinedDeparturesReviewAnnotation annotation in annotations)
        {
            string text = DepartureAnnotationFormatter.StatusAndNote(annotation);
            if (text.Length == 0 || !annotation.AppliesTo(columns))
            {
                continue;
            }

            int position = PositionOf(columns, annotation.ColumnIndex);
            // PrimaryColumnOf maps a source position to the plan column that carries that file, so
            // notes sit beside the file they describe.
            int anchor = position >= 0 ? CombinedRowPlan.PrimaryColumnOf(plan, position) : plan.Count - 1;
            NoteComment(sheet, rowIndex, anchor, text);
        }
    }

    /// <summary>
    /// A cell holds one comment, so a further note on the same cell is appended on a new line.
    /// </summary>
    private static void NoteComment(Worksheet sheet, int row, int column, string note)
    {
        Comment? existing = sheet.Comments[row, column];
        if (existing is not null)
        {
            // A second note on the same anchor cell goes on a new line of the same comment, in the
            // order the annotations are listed.
            existing.Note = existing.Note + "\n" + note;
            return;
        }

        var commentIndex = sheet.Comments.Add(row, column);
        sheet.Comments[commentIndex].Note = note;
    }

    private static int PositionOf(IReadOnlyList<DepartureColumn> columns, int sourceColumnIndex)
    {
        for (var i = 0; i < columns.Count; i++)
        {
            if (columns[i].Index == sourceColumnIndex)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Bound text to Excel's 32767-character cell limit. Longer strings are cut and end with
    /// a visible marker.
    /// </summary>
    private static string TruncatedForCell(string value)
    {
        const int limit = 32767;
        const string marker = "[...]";
        if (value.Length <= limit)
        {
            return value;
        }

        // This keeps at most 32762 chars plus the 5-char marker, so the result is 32767 chars or
        // fewer.
        return value[..TrimTrailingSurrogateHalf(value, limit - marker.Length)] + marker;
    }

    /// <summary>As <see cref="TruncatedForCell"/>, for coloured text.</summary>
    /// <remarks>
    /// One cell holds at most 32767 characters, so a long change is shown head-and-tail around
    /// a marker rather than cut off. Formatting is kept on both halves; the marker takes the
    /// default formatting.
    /// </remarks>
    private static XlsxRichText HeadAndTail(XlsxRichText value)
    {
        // Both limits are counted in UTF-16 chars. The head is 2000 chars, the marker 5, and the
        // tail 32767 - 2000 - 5 = 30762, so a 40000-char text keeps [0, 2000) and [9238, 40000),
        // which is 32767 in all.
        const int limit = 32767;
        const string marker = "[...]";
        const int headLength = 2000;

        string text = value.Text;
        if (text.Length <= limit)
        {
            return value;
        }

        var tailStart = text.Length - (limit - headLength - marker.Length);
        // If the tail would start on a low surrogate, that whole pair is dropped rather than
        // split. The result then falls one char short of the limit, which is fine because it only
        // needs to stay at or under it.
        if (char.IsLowSurrogate(text[tailStart]))
        {
            tailStart++;
        }

        // Trimming the head may shorten it to 1999 chars, and that also keeps the total under the
        // limit.
        IEnumerable<XlsxTextRun> head = Runs(value.Runs, 0, TrimTrailingSurrogateHalf(text, headLength));
        // The marker run is a default run, so PutText leaves it unformatted.
        XlsxTextRun skipped = XlsxTextRun.Default with { Text = marker };
        IEnumerable<XlsxTextRun> tail = Runs(value.Runs, tailStart, text.Length - tailStart);

        var runs = head.Append(skipped).Concat(tail).ToList();
        // The text is rebuilt from the runs so that Text and Runs describe the same characters.
        // PutText relies on this to place each run's formatting offsets.
        return new XlsxRichText(string.Concat(runs.Select(run => run.Text)), runs);
    }

    /// <summary>
    /// Never cut between a high surrogate and its low surrogate. Truncating there leaves one
    /// half of an astral-plane character — a three-byte WTF-8 sequence — that Excel reads as an
    /// underlying file problem and marks the workbook corrupt.
    /// </summary>
    private static int TrimTrailingSurrogateHalf(string text, int length)
    {
        // This expects 1 <= length <= text.Length; a length of 0 would read text[-1]. It only
        // drops a trailing high surrogate, so the result may be one less than asked.
        return char.IsHighSurrogate(text[length - 1]) ? length - 1 : length;
    }

    private static IEnumerable<XlsxTextRun> Runs(IEnumerable<XlsxTextRun> runs, int start, int length)
    {
        // This slices [start, end) across runs that lie back to back. For example, with start=3
        // and length=4, a run covering [5, 10) yields its first 2 chars. Runs wholly outside the
        // range yield nothing, so empty runs are never produced.
        var end = start + length;
        var position = 0;
        foreach (XlsxTextRun run in runs)
        {
            var runEnd = position + run.Text.Length;
            var from = Math.Max(start, position);
            var to = Math.Min(end, runEnd);

            if (from < to)
            {
                yield return run with { Text = run.Text.Substring(from - position, to - from) };
            }

            position = runEnd;
        }
    }

    /// <summary>
    /// Write a rich cell by assigning its whole text and then formatting by character range.
    ///
    /// Aspose's <c>PutValue(string)</c> renders \n as a tofu glyph in a cell previously parsed
    /// as empty. Appending rich text instead needs an existing SST
    /// entry to splice into — which a fresh workbook does not have. Assigning the full string
    /// works from an empty cell, and then the style runs are applied by character range via
    /// FontSetting.
    /// </summary>
    private static void PutText(Cell cell, XlsxRichText value)
    {
        // Empty text leaves the cell without a value, and only the style set by WriteRow applies.
        if (string.IsNullOrEmpty(value.Text))
        {
            return;
        }

        // One cell holds at most 32767 characters. Anything past that is shown head-and-tail
        // around a marker rather than cut off.
        value = HeadAndTail(value);

        // The whole string is assigned first, and then the runs are styled by offset; the offsets
        // assume the runs together make up exactly this text.
        cell.PutValue(value.Text);

        var start = 0;
        foreach (XlsxTextRun run in value.Runs)
        {
            // Default runs keep the cell font, so only runs that differ from it get a FontSetting.
            if (run.Text.Length > 0 && !run.IsDefault)
            {
                FontSetting setting = cell.Characters(start, run.Text.Length);
                if (run.IsBold)
                {
                    setting.Font.IsBold = true;
                }
                if (run.IsStrikethrough)
                {
                    setting.Font.IsStrikeout = true;
                    // A run's colour applies whenever it has one, whether it is struck through,
                    // underlined or plain. The three branches only differ in which other flag
                    // comes with the colour.
                    if (run.Color.HasValue)
                    {
                        setting.Font.Color = run.Color.Value;
                    }
                }
                if (run.IsUnderline)
                {
                    setting.Font.Underline = FontUnderlineType.Single;
                    if (run.Color.HasValue)
                    {
                        setting.Font.Color = run.Color.Value;
                    }
                }
                if (run.Color.HasValue && !run.IsStrikethrough && !run.IsUnderline)
                {
                    setting.Font.Color = run.Color.Value;
                }
            }

            start += run.Text.Length;
        }
    }

    private static void FormatColumns(Worksheet sheet, int columnCount)
    {
        const double maximumWidth = 50;

        for (var c = 0; c < columnCount; c++)
        {
            // Columns are auto-fitted first and then capped at 50. Narrower columns keep their
            // fitted width, and long text wraps within the cap.
            sheet.AutoFitColumn(c);
            if (sheet.Cells.GetColumnWidth(c) > maximumWidth)
            {
                sheet.Cells.SetColumnWidth(c, maximumWidth);
            }
        }
    }
}
