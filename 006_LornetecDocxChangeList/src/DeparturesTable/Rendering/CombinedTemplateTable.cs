using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering;

/// <summary>
/// A combined template's content table: its header row, its data row and the compiled
/// <see cref="CombinedRowPlan"/> (the column fan-out and the placements). The combined counterpart
/// of <see cref="DepartureTemplateTable"/>.
/// </summary>
internal sealed record CombinedTemplateTable(TableRow HeaderRow, TableRow DataRow, CombinedRowPlan Plan)
{
    /// <summary>
    /// Reads the template's departures table — the last <see cref="Table"/> in the body, its first
    /// row the header and its last the data row — and compiles the fan-out plan, cross-checking
    /// both rows against the data row's declared columns.
    /// </summary>
    /// <param name="body">The template's reading body.</param>
    /// <param name="authoredWidths">The data row's cells' authored widths (null where not
    /// authored).</param>
    public static CombinedTemplateTable Read(Body body, Func<TableRow, IReadOnlyList<double?>> authoredWidths)
    {
        // Descendants include nested tables and their rows, so a table or row nested inside the
        // last table is counted too; a body without tables throws here.
        var rows = body.Descendants<Table>().Last().Descendants<TableRow>().ToList();
        var headerRow = rows[0];
        // With a single row the header and data row are the same row.
        var dataRow = rows[^1];
        var cellTexts = DeparturesTemplateText.CellParagraphTexts(dataRow);
        var plan = CombinedRowPlan.Compile(cellTexts, authoredWidths(dataRow));
        // The header row is checked against the data row's columns too, so that each projected
        // column has a header cell to carry.
        plan.EnsureRowFits(headerRow.Descendants<TableCell>().Count());
        plan.EnsureRowFits(dataRow.Descendants<TableCell>().Count());

        // Every placement's cell must have the paragraph it places into — a content control
        // wrapped around it has no paragraph to place into.
        var unfillable = plan.Placements.FirstOrDefault(placement =>
            placement.ParagraphIndex >= cellTexts[placement.CellIndex].Count);
        // A paragraph index beyond the cell's paragraphs would have nothing to fill, so this is
        // rejected here rather than when rendering.
        if (unfillable != null)
        {
            throw new InvalidOperationException(
                $"The combined departures template's data cell {unfillable.CellIndex + 1} has no paragraph " +
                    $"to fill; its content must not be wrapped in a content control.");
        }

        return new CombinedTemplateTable(headerRow, dataRow, plan);
    }
}
