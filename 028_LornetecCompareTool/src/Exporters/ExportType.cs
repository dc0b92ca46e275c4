/*
 * Lists export kinds; None is the zero value, so a default or unset ExportType reads as no export.
 */
namespace Lornetec.CompareTool.Exporters;

public enum ExportType
{
    None,
    Original,
    Revised,
    Redline,
    TrackChanges,
    NativeOfficeTrackChanges,
    ChangedPages,
    ChangesReport,
    SideBySide,
    OriginalWithHighlights,
    RevisedWithHighlights,
    SideBySideSingleDocument,
    DeparturesTable,
    AiReadyRedline
}
