/*
 * Penalty with a constant label and the same dim gray as the date and table penalties.
 */
using System.Drawing;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Penalties;

public class LeavingRegionPenalty : IPenalty
{
    public string Label => "LeavingRegionPenalty";
    public Color Color => Color.DimGray;
}
