/*
 * Penalty labelled blockConfigurationPenalty and colored red, both assigned once in the
 * constructor.
 */
using System.Drawing;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Penalties;

public class BlockConfigurationPenalty : IPenalty
{
    public string Label { get; }
    public Color Color { get; }

    public BlockConfigurationPenalty()
    {
        Label = "blockConfigurationPenalty";
        Color = Color.Red;
    }
}
