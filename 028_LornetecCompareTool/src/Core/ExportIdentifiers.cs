/*
 * Lists exportable comparison documents; integer values follow declaration order, so reordering
 * changes them.
 */
namespace Lornetec.CompareTool.Core;

public enum ExportIdentifiers
{
    Original,
    Revised,
    Redline,
    TrackChanges,
    ChangedPages,
    ChangesReport,
    SideBySide,
    SideBySideSingleDocument,
    OriginalWithHighlights,
    RevisedWithHighlights,
    DeparturesTable,
    AiReadyRedline
}
