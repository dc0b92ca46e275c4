using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Text;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering;

/// <summary>
/// The layout a source row will draw: which field tokens go into which paragraph of which cell. When no cell declares a field,
/// the default layout is used: one token per cell, <c>DepartureId</c>, <c>Reference</c>, <c>Departure</c> and <c>ReviewNotes</c>,
/// each in the cell's first paragraph.
/// </summary>
internal sealed record DepartureRowPlan(IReadOnlyList<DeparturePlacement> Placements)
{
    /// <summary>
    /// Built once and returned to every row that declares nothing.
    /// </summary>
    private static readonly DepartureRowPlan Default = new(
    [
        Place(0, "DepartureId"),
        Place(1, "Reference"),
        Place(2, "Departure"),
        Place(3, "ReviewNotes"),
    ]);

    /// <summary>
    /// Compiles the placements from one source row's cells' paragraph texts, indexed by <c>[cell][paragraph]</c>, dropping a paragraph
    /// that declares nothing. The default layout when none does.
    /// </summary>
    public static DepartureRowPlan Compile(IReadOnlyList<IReadOnlyList<string>> cellParagraphTexts)
    {
        // Cell and paragraph indexes come from position in the input, so an empty paragraph or
        // cell still takes up its index and later placements keep their real coordinates.
        var placements = cellParagraphTexts
            .SelectMany((paragraphs, cell) => paragraphs.Select(
                (text, paragraph) => new DeparturePlacement(cell, paragraph, TokenTemplate.Parse(text))))
            .Where(placement => placement.Segments.Any(DeclaresAField))
            .ToList();

        // An empty row, or one whose text names no known field, falls back to the shared four-cell
        // default rather than an empty plan, so nothing in the row is left unfilled.
        return placements.Count > 0 ? new DepartureRowPlan(placements) : Default;
    }

    /// <summary>
    /// Whether any paragraph of any cell of the source row holds a token that names a Departure field.
    /// </summary>
    public static bool DeclaresFields(IReadOnlyList<IReadOnlyList<string>> cellParagraphTexts) =>
        cellParagraphTexts.Any(paragraphs => paragraphs.Any(text => TokenTemplate.Parse(text).Any(DeclaresAField)));

    /// <summary>
    /// Only tokens whose id is a known Departure field count; any other token, and plain text,
    /// leaves the paragraph undeclared.
    /// </summary>
    private static bool DeclaresAField(TemplateSegment segment) =>
        segment is TemplateSegment.Token token && DepartureFields.DataById.ContainsKey(token.Id);

    private static DeparturePlacement Place(int cell, string id) =>
        new(cell, 0, [new TemplateSegment.Token(id)]);
}
