/*
 * Penalty with the label horizontalBarrierPenalty, assigned once in the constructor, and a lime
 * color.
 */
using System.Drawing;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Penalties;

public class HorizontalBarrierPenalty : IPenalty
{
    public string Label { get; }
    public Color Color => Color.Lime;

    public HorizontalBarrierPenalty()
    {
        Label = "horizontalBarrierPenalty";
    }
}
