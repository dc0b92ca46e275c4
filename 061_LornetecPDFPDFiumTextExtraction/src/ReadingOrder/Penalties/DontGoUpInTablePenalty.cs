/*
 * Penalty whose label, set in the constructor, differs from its class name; its color is violet.
 */
using System.Drawing;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Penalties;

public class DontGoUpInTablePenalty : IPenalty
{
    public string Label { get; }
    public Color Color => Color.Violet;

    public DontGoUpInTablePenalty()
    {
        Label = "DontLetItGoUpInATablePenalty";
    }
}
