namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>Fixed look of the appendix (redaction) boxes.</summary>
/// <param name="Fill">Box fill colour, packed 0xRRGGBB.</param>
/// <param name="LabelColour">Colour of the reason label drawn in a box, packed 0xRRGGBB.</param>
/// <param name="LabelFontSize">Largest size, in points, the reason label is drawn at.</param>
public sealed record BoxStyle(uint Fill, uint LabelColour, float LabelFontSize);
