namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// Selects which pages an OCR request run should analyse.
/// </summary>
public enum OcrScope
{
    /// <summary>
    /// Only pages that need OCR.
    /// </summary>
    PagesNeedingOcr,

    /// <summary>
    /// Every page of the document.
    /// </summary>
    AllPages,
}
