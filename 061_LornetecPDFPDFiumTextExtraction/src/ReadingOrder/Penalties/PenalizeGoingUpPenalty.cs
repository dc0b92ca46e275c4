/*
 * Penalty labelled penalizeGoingUpPenalty in the constructor, with a fixed blue color.
 */
using System.Drawing;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Penalties;

public class PenalizeGoingUpPenalty : IPenalty
{
    public string Label { get; }
    public Color Color => Color.Blue;

    public PenalizeGoingUpPenalty()
    {
        Label = "penalizeGoingUpPenalty";
    }
}
