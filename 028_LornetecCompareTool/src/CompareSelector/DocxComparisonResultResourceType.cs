namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// The files a Word comparison produces.
/// </summary>
public enum DocxComparisonResultResourceType
{
    OriginalDocument,
    ModifiedDocument,
    RevisionDocx,
    RedlinePdf,
    RedlinePreviewPdfPdf,
    RedlineChangedPagesPdf,
    RedlineSummary,
    ComparisonData,
    OriginalToRedlineScrollmap,
    ModifiedToRedlineScrollmap,
}
