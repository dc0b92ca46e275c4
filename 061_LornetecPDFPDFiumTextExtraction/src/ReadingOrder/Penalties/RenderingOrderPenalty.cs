/*
 * Penalty labelled renderingOrderPenalty and colored red, the same color as
 * BlockConfigurationPenalty.
 */
using System.Drawing;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Penalties;

public class RenderingOrderPenalty : IPenalty
{
    public string Label { get; }
    public Color Color { get; }

    public RenderingOrderPenalty()
    {
        Label = "renderingOrderPenalty";
        Color = Color.Red;
    }
}
