namespace Lornetec.Aspose.Cells;

/// <summary>
/// Whether a workbook fits Aspose's single-page PDF mode along each axis.
/// </summary>
/// <remarks>
/// Height and width are independent - a tall sheet can keep a single page horizontally - so
/// <c>OnePagePerSheet</c> must only be raised when both axes fit, and
/// <c>AllColumnsInOnePagePerSheet</c> only for the width axis.
/// </remarks>
public readonly struct PdfPageFit
{
    /// <summary>
    /// A default instance has both axes false, whereas Measure starts from both true.
    /// </summary>
    public PdfPageFit(bool heightFits, bool widthFits)
    {
        HeightFits = heightFits;
        WidthFits = widthFits;
    }

    public bool HeightFits { get; }

    public bool WidthFits { get; }
}
