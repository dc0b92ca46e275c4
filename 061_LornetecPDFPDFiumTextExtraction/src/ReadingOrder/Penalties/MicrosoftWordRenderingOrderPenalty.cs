/*
 * Penalty with label microsoftWordRenderingOrder and a slate blue color, both get-only properties
 * assigned once in the constructor.
 */
using System.Drawing;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Penalties;

public class MicrosoftWordRenderingOrderPenalty : IPenalty
{
    public string Label { get; }
    public Color Color { get; }

    public MicrosoftWordRenderingOrderPenalty()
    {
        Label = "microsoftWordRenderingOrder";
        Color = Color.SlateBlue;
    }
}
