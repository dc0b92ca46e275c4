/*
 * Penalty whose label and dim gray color are constant expression-bodied properties.
 */
using System.Drawing;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Penalties;

public class DontGoBetweenDatesPenalty : IPenalty
{
    public string Label => "DontGoBetweenDatesPenalty";
    public Color Color => Color.DimGray;
}
