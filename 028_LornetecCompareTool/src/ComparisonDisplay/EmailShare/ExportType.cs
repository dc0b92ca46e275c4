/*
 * Lists the kinds of output a comparison can be exported as, with None as the default zero value.
 */
namespace Lornetec.CompareTool.ComparisonDisplay.EmailShare
{
    public enum ExportType
    {
        None,
        Original,
        Revised,
        Redline,
        TrackChanges,
        ChangedPages,
        ChangesReport,
        SideBySide,
        OriginalWithHighlights,
        RevisedWithHighlights,
        SideBySideSingleDocument,
        DeparturesTable,
    }
}
