/*
 * Turns obstacles, gutters and XY-cut bounds into barrier weights. Each weight is a configured
 * per-kind factor times a length or extent, scaled by the page size ratio fixed at construction.
 * For example, a factor of 2, an obstacle length of 100 and a ratio of 0.5 give a weight of 100.
 */
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder;

public class BarrierWeights
{
    private readonly ReadingOrderParameters _readingOrderParameters;
    private readonly double _pageSizeRatio;

    public BarrierWeights(ReadingOrderParameters readingOrderParameters, double pageSizeRatio)
    {
        _readingOrderParameters = readingOrderParameters;
        _pageSizeRatio = pageSizeRatio;
    }

    public double ForHorizontalObstacle(HorizontalObstacle obstacle)
    {
        return _readingOrderParameters.WeightForHorizontalObstacle * obstacle.Length * _pageSizeRatio;
    }

    public double ForVerticalObstacle(VerticalObstacle obstacle)
    {
        return _readingOrderParameters.WeightForVerticalObstacle * obstacle.Length * _pageSizeRatio;
    }

    /// <summary>
    /// Unlike the other weights, this one counts both dimensions, each with its own factor, and the
    /// ratio multiplies their sum.
    /// </summary>
    public double ForVerticalGutter(Rectangle rectangle)
    {
        return _pageSizeRatio * (
            _readingOrderParameters.WeightForVerticalGutterHeight * rectangle.Height +
            _readingOrderParameters.WeightForVerticalGutterWidth * rectangle.Width);
    }

    /// <summary>
    /// Vertical cut bounds are weighted by their height, and the horizontal variant below by its
    /// width.
    /// </summary>
    public double ForVerticalXYCutBounds(Rectangle cutBounds)
    {
        return _readingOrderParameters.WeightForVerticalXYCutBounds * cutBounds.Height * _pageSizeRatio;
    }

    public double ForHorizontalXYCutBounds(Rectangle cutBounds)
    {
        return _readingOrderParameters.WeightForHorizontalXYCutBounds * cutBounds.Width * _pageSizeRatio;
    }
}
