/*
 * Pairs the shared reading-order parameters with a per-call page size ratio, so each Build call
 * yields a separate BarrierWeights for that ratio.
 */
namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder;

public class BarrierWeightsBuilder
{
    private readonly ReadingOrderParameters _readingOrderParameters;

    public BarrierWeightsBuilder(ReadingOrderParameters readingOrderParameters)
    {
        _readingOrderParameters = readingOrderParameters;
    }

    public BarrierWeights Build(double pageSizeRatio)
    {
        return new BarrierWeights(_readingOrderParameters, pageSizeRatio);
    }
}
