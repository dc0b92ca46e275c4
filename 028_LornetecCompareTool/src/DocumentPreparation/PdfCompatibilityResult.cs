namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// Result of PDF compatibility check indicating whether stripping is needed for each document.
/// </summary>
public record PdfCompatibilityResult(bool ShouldStripLeft, bool ShouldStripRight)
{
    /// <summary>
    /// No stripping needed for either document.
    /// </summary>
    public static PdfCompatibilityResult NoStrippingNeeded { get; } = new(false, false);
}
