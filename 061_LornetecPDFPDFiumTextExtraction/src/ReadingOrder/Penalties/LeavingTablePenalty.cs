/*
 * Penalty labelled LeavingTablePenalty in the constructor; its dim gray color matches the region
 * and date penalties.
 */
using System.Drawing;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Penalties;

public class LeavingTablePenalty : IPenalty
{
    public string Label { get; }
    public Color Color => Color.DimGray;

    public LeavingTablePenalty()
    {
        Label = "LeavingTablePenalty";
    }
}
