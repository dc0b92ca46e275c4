/*
 * Penalty labelled distancePenalty in the constructor, with a fixed gold color.
 */
using System.Drawing;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Penalties;

public class DistancePenalty : IPenalty
{
    public string Label { get; }
    public Color Color => Color.Gold;

    public DistancePenalty()
    {
        Label = "distancePenalty";
    }
}
