namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// One watermark rule: low-opacity, rotated text tiled across the content box of the pages.
/// </summary>
/// <param name="Text">Exact watermark text, rendered tiled across the content box.</param>
public sealed record WatermarkRule(string Text)
{
    /// <summary>Font size in points.</summary>
    public double SizePt { get; init; } = 72;

    /// <summary>Opacity of the watermark text (0 to 1).</summary>
    public double Opacity { get; init; } = 0.15;

    /// <summary>Rotation angle of the tiles, in degrees.</summary>
    public double AngleDegrees { get; init; } = 45;
}
