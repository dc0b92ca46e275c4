using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Text;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering;

/// <summary>
/// The combined departures template's presentation model — the answer to "what does one row look
/// like 1..N times beside itself?".
///
/// Where <see cref="DepartureRowPlan"/> describes one document's row, a combined template fans its
/// cells out: every per-document cell becomes one column per compared file, its width divided
/// between them, while the other cells print once at their own width.
///
/// It composes <see cref="DepartureRowPlan"/> rather than reimplementing field resolution: the
/// content placements are that plan's, applied to this fan-out.
/// </summary>
/// <param name="Columns">The fan-out: the per-document cells in the primary cell's position,
/// the other cells where the template declared them.</param>
/// <param name="Placements">The content placements, exactly as <see cref="DepartureRowPlan"/>
/// compiles the template's row.</param>
internal sealed record CombinedRowPlan(
    IReadOnlyList<CombinedColumnSpec> Columns,
    IReadOnlyList<DeparturePlacement> Placements)
{
    /// <summary>
    /// The row of a template that declares no fields: the single-file table's four fields at
    /// fixed widths, with the per-document content in the third cell.
    /// </summary>
    private static readonly CombinedRowPlan singleFileFallback = new(
        new[]
        {
            new CombinedColumnSpec(0, false, false, 4),
            new CombinedColumnSpec(1, false, false, 12),
            new CombinedColumnSpec(2, true, true, 68),
            new CombinedColumnSpec(3, false, false, 16),
        },
        new[]
        {
            Zero(0, "DepartureId"),
            Zero(1, "Reference"),
            Zero(2, "Departure"),
            Zero(3, "ReviewNotes"),
        });

    /// <summary>
    /// Compiles a template row into this row's layout and content placements.
    ///
    /// A row that declares no fields yields the single-file fallback layout; a row that declares
    /// fields but no per-document one (<c>{Departure}</c>/<c>{Page}</c>) is rejected.
    /// </summary>
    public static CombinedRowPlan Compile(
        IReadOnlyList<IReadOnlyList<string>> cellParagraphTexts,
        IReadOnlyList<double?> authoredWidths)
    {
        // A template with no fields at all skips every check below, including the per-document
        // one, and gets the fixed four-cell layout whatever its cell count.
        if (!DepartureRowPlan.DeclaresFields(cellParagraphTexts))
        {
            return singleFileFallback;
        }

        // The per-document cells.
        var perDocumentCell = cellParagraphTexts
            .Select(paragraphs => paragraphs.Any(text => TokenTemplate.Parse(text)
                .Any(segment => segment is TemplateSegment.Token token && DepartureFields.IsColumnAxisToken(token.Id))))
            .ToList();
        // Without a per-document cell the fan-out would have nothing to repeat per file, so fields
        // without one are an authoring error rather than a fallback case.
        if (!perDocumentCell.Contains(true))
        {
            throw new InvalidOperationException(
                "The combined departures template declares no per-document field ({Departure}/{Page}); " +
                    "it cannot express a column per document.");
        }

        // The placements put shared content into this cell, so every file's copy of it must be
        // marked primary for PrimaryColumnOf to find.
        var primaryColumn = PrimaryCell(cellParagraphTexts, perDocumentCell);
        var widths = ResolvedWidths(authoredWidths, cellParagraphTexts.Count);

        var columns = new List<CombinedColumnSpec>();
        for (var cell = 0; cell < cellParagraphTexts.Count; cell++)
        {
            // All per-document cells, wherever the template put them, are gathered at the primary
            // cell's position as one contiguous run; Project repeats only contiguous runs, so
            // scattering them would split the per-file groups.
            if (cell == primaryColumn)
            {
                // The primary column carries every per-document cell as a derived column.
                columns.AddRange(Enumerable.Range(0, perDocumentCell.Count)
                    .Where(c => perDocumentCell[c])
                    .Select(c => new CombinedColumnSpec(c, true, c == primaryColumn, widths[c])));
            }
            else if (!perDocumentCell[cell])
            {
                // Per-document cells other than the primary are skipped here because the primary
                // branch has already added them.
                columns.Add(new CombinedColumnSpec(cell, false, false, widths[cell]));
            }
        }

        // The content is the single-file row's, compiled from the same paragraphs.
        var content = DepartureRowPlan.Compile(cellParagraphTexts);
        return new CombinedRowPlan(columns, content.Placements);
    }

    /// <summary>
    /// The layout for <paramref name="fileCount"/> documents: each run of per-document columns
    /// repeated once per file (<see cref="CombinedColumn.FileIndex"/>), its widths divided by the
    /// file count; the other columns keep their width.
    /// </summary>
    public IReadOnlyList<CombinedColumn> Project(int fileCount)
    {
        var columns = new List<CombinedColumn>();
        for (var c = 0; c < this.Columns.Count; c++)
        {
            if (!this.Columns[c].PerDocument)
            {
                columns.Add(new CombinedColumn(this.Columns[c].TemplateCell, null, false, this.Columns[c].WidthPct));
                continue;
            }

            // The contiguous per-document group, repeated per file beside itself; widths divide by
            // the file count so one row spans the content width.
            var group = this.Columns.Skip(c).TakeWhile(column => column.PerDocument).ToList();
            // With fileCount of zero no per-document column is emitted at all; with three files a
            // 68% column becomes three columns of about 22.67% each.
            for (var file = 0; file < fileCount; file++)
            {
                columns.AddRange(group.Select(
                    column => new CombinedColumn(column.TemplateCell, file, column.IsPrimary, column.WidthPct / fileCount)));
            }

            // Skips past the group just emitted; the loop's own increment supplies the remaining
            // step.
            c += group.Count - 1;
        }

        return columns;
    }

    /// <summary>
    /// Asserts that a row of <paramref name="rowCellCount"/> cells holds every column the data row
    /// declares.
    /// </summary>
    public void EnsureRowFits(int rowCellCount)
    {
        // Columns keep template indices, so the highest index plus one is the cell count the row
        // must reach even when some cells were dropped from the fan-out.
        var declared = this.Columns.Max(column => column.TemplateCell) + 1;
        if (rowCellCount < declared)
        {
            throw new InvalidOperationException(
                $"The combined departures template has a {rowCellCount}-cell row where the data row " +
                    $"declares {declared} columns; every row of the table must have the same cells.");
        }
    }

    /// <summary>
    /// The index within <paramref name="layout"/> of <paramref name="file"/>'s primary column.
    /// </summary>
    public static int PrimaryColumnOf(IReadOnlyList<CombinedColumn> layout, int file)
    {
        // Throws when the layout has no primary column for that file, for instance when the file
        // index is at or beyond the projected file count.
        return layout.Select((column, index) => (Column: column, Index: index))
            .First(x => x.Column.IsPrimary && x.Column.FileIndex == file)
            .Index;
    }

    private static DeparturePlacement Zero(int cellIndex, string field) => new(
        cellIndex,
        0,
        new TemplateSegment[] { new TemplateSegment.Token(field) });

    /// <summary>
    /// The template cell the shared content places into: the first per-document cell declaring
    /// <c>{Departure}</c>, else the first per-document cell.
    /// </summary>
    private static int PrimaryCell(IReadOnlyList<IReadOnlyList<string>> cellParagraphTexts, IReadOnlyList<bool> perDocumentCell)
    {
        for (var cell = 0; cell < cellParagraphTexts.Count; cell++)
        {
            if (perDocumentCell[cell] && DeclaresField(cellParagraphTexts[cell], DepartureFieldId.Departure))
            {
                return cell;
            }
        }

        // At least one per-document cell exists here, because Compile has already rejected rows
        // without one.
        return Enumerable.Range(0, perDocumentCell.Count).First(cell => perDocumentCell[cell]);
    }

    private static bool DeclaresField(IReadOnlyList<string> paragraphs, DepartureFieldId id) =>
        paragraphs
            .SelectMany(text => TokenTemplate.Parse(text))
            .Any(segment => segment is TemplateSegment.Token token && DepartureFields.DataField(token.Id)?.Id == id);

    /// <summary>
    /// The data row's widths as percentages, in template order; a cell with no positive width takes
    /// the average of the positive ones, so a width-less template splits the content width evenly.
    /// </summary>
    private static IReadOnlyList<double> ResolvedWidths(IReadOnlyList<double?> authoredWidths, int cellCount)
    {
        // Null, zero and negative widths, and cells beyond the authored list, all count as
        // unauthored.
        var widths = Enumerable.Range(0, cellCount).Select(cell => cell < authoredWidths.Count && authoredWidths[cell] is > 0
            ? authoredWidths[cell]!.Value
            : 0d)
            .ToList();
        var width = widths.Where(weight => weight > 0).ToList();
        // With no positive width at all every cell gets 1, so the widths split evenly after
        // normalising.
        var uniform = width.Count > 0 ? width.Average() : 1d;
        widths = widths.Select(weight => weight > 0 ? weight : uniform).ToList();
        var total = widths.Sum();
        // Normalises to a 100 total: authored widths of 2, none and 6 give an average of 4, so 2,
        // 4, 6 over 12 gives about 16.67%, 33.33% and 50%.
        return widths.Select(weight => weight / total * 100).ToList();
    }
}
