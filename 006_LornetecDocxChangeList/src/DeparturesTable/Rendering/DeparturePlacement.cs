/*
 * Records which cell and paragraph receive a list of template segments.
 */
using Lornetec.Utilities.NetStandard.Text;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Rendering;

internal sealed record DeparturePlacement(
    int CellIndex,
    int ParagraphIndex,
    IReadOnlyList<TemplateSegment> Segments);
