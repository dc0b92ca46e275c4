namespace Lornetec.CompareTool.ComparisonExecution;

/// <summary>
/// Selects which PDF redline engine to use for PDF-to-PDF comparisons.
/// </summary>
public enum PdfRedlineEngine
{
    /// <summary>
    /// Respects the server-side configuration setting.
    /// </summary>
    Default = 0,

    /// <summary>
    /// Forces the layout-agnostic pipeline (skipping margin markup detection and page alignment).
    /// </summary>
    LayoutAgnostic = 1,
    
    /// <summary>
    /// Forces the classic pipeline (always-on OCR, page alignment, whole-page merge records).
    /// </summary>
    Classic = 2
}
