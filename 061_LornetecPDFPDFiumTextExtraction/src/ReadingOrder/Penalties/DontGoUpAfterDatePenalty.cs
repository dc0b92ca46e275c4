/*
 * Penalty with a constant label and dim gray color from expression-bodied properties.
 */
using System.Drawing;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Penalties;

public class DontGoUpAfterDatePenalty : IPenalty
{
    public string Label => "DontGoUpAfterDatePenalty";
    public Color Color => Color.DimGray;
}
