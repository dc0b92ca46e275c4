namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Readonly value type, so two sizes with equal dimensions compare equal.
/// </summary>
public readonly record struct PaperSize(double Width, double Height)
{
    // Standard paper sizes in PDF points (1/72 inch).
    public static PaperSize A4 => new(595.28, 841.89);

    /// <summary>
    /// 8.5 × 11 inches at 72 points per inch gives 612 × 792.
    /// </summary>
    public static PaperSize Letter => new(612, 792);
}
