namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

/// <summary>
/// Steps a comparison task reports through its name; values are observed via the comparison's
/// update stream, so adding a member is visible to every subscriber.
/// </summary>
public enum ComparisonStep
{
    /// <summary>
    /// Transfer metadata from the metadata context to the compare context.
    /// This ensures the metadata annotation step executes before metadata display operations.
    /// </summary>
    AnnotateMetadata,

    DocxCompare,

    /// <summary>
    /// Generates clean (non-redline) PDFs as the base document for DOCX comparison.
    /// </summary>
    DocxRedlineBase,
    DocxRedline,
    DocxChangeList,
    DeparturesTable,

    ExcelRedline,
    PowerPointRedline,
    
    PptxViewerPdf,

    PdfCompare,
    
    ViewerPdfGeneration,
    
    RedlinePdfGeneration,
    
    OfficeCompare,
    
    ThreePaneView,
    
    FilterPdfPages,
}
