/*
 * Penalty whose label, VerticalBarrierPenalty, is capitalized unlike the horizontal one; its color
 * is green.
 */
using System.Drawing;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Penalties;

public class VerticalBarrierPenalty : IPenalty
{
    public string Label { get; }
    public Color Color => Color.Green;

    public VerticalBarrierPenalty()
    {
        Label = "VerticalBarrierPenalty";
    }
}
