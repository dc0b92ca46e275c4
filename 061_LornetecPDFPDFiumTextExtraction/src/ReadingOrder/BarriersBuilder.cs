/*
 * Converts three kinds of layout evidence (line obstacles, gutter rectangles and XY cuts) into a
 * Barriers set of vertical and horizontal barriers, each tagged with its BarrierType source. Every
 * method first builds a BarrierWeights for the given page size ratio through the injected builder.
 * It then projects its input with LINQ into barriers whose weight comes from the matching
 * BarrierWeights method. Rectangle-based inputs are reduced to a centre line, while obstacles keep
 * their own positions.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Obstacles;
using Lornetec.PDF.PDFiumTextExtraction.ReadingOrder.Metrics;
using Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Segmentation;

namespace Lornetec.PDF.PDFiumTextExtraction.ReadingOrder;

public class BarriersBuilder
{
    private readonly BarrierWeightsBuilder _barrierWeightsBuilder;

    public BarriersBuilder(BarrierWeightsBuilder barrierWeightsBuilder) => _barrierWeightsBuilder = barrierWeightsBuilder;

    /// <summary>
    /// Obstacles keep their own coordinates: vertical ones map X and StartY to EndY, and horizontal
    /// ones map Y and StartX to EndX. Each barrier is weighted by the obstacle's length.
    /// </summary>
    public Barriers BarriersFromObstacles(
        HorizontalAndVerticalObstacles obstacles,
        double pageSizeRatio
    )
    {
        // A fresh weights object is built on each call so that the ratio applies to this page
        // only; the other two methods do the same.
        var weights = _barrierWeightsBuilder.Build(pageSizeRatio);

        return new Barriers(
            obstacles.VerticalObstacles
                .Select(
                    obstacle => new VerticalBarrier(
                        weights.ForVerticalObstacle(obstacle),
                        x: obstacle.X,
                        yMin: obstacle.StartY,
                        yMax: obstacle.EndY,
                        source: BarrierType.Obstacle
                    )
                ),
            obstacles.HorizontalObstacles
                .Select(
                    obstacle => new HorizontalBarrier(
                        weights.ForHorizontalObstacle(obstacle),
                        y: obstacle.Y,
                        xMin: obstacle.StartX,
                        xMax: obstacle.EndX,
                        source: BarrierType.Obstacle
                    )
                )
        );
    }

    /// <summary>
    /// Gutters yield only vertical barriers, each placed at the gutter's horizontal midpoint and
    /// spanning from its Top to its Bottom, so the horizontal list is always empty.
    /// </summary>
    public Barriers BarriersFromGutters(IEnumerable<Rectangle> gutters, double pageSizeRatio)
    {
        var weights = _barrierWeightsBuilder.Build(pageSizeRatio);

        return new Barriers(
            gutters
                .Select(
                    gutter => new VerticalBarrier(
                        weights.ForVerticalGutter(gutter),
                        x: (gutter.Left + gutter.Right) / 2,
                        yMin: gutter.Top,
                        yMax: gutter.Bottom,
                        source: BarrierType.Gutter
                    )
                ),
            Enumerable.Empty<HorizontalBarrier>()
        );
    }

    /// <summary>
    /// Cuts are split by Kind, and only Vertical or Horizontal cuts contribute. A vertical cut
    /// becomes a vertical barrier at the midpoint of its left and right edges, so Left 100 and
    /// Right 120 give x = 110. A horizontal cut becomes a horizontal barrier at the midpoint of its
    /// top and bottom edges.
    /// </summary>
    public Barriers BarriersFromXYCuts(IReadOnlyList<XYCut> cuts, double pageSizeRatio)
    {
        var weights = _barrierWeightsBuilder.Build(pageSizeRatio);

        return new Barriers(
            verticalBarriers: cuts
                .Where(cut => cut.Kind == XYCut.CutKind.Vertical)
                .Select(cut => cut.Cut)
                .Select(
                    bounds => new VerticalBarrier(
                        weights.ForVerticalXYCutBounds(bounds),
                        x: (bounds.Left + bounds.Right) / 2,
                        yMin: bounds.Top,
                        yMax: bounds.Bottom,
                        source: BarrierType.XyCut
                    )
                ),
            horizontalBarriers: cuts
                .Where(cut => cut.Kind == XYCut.CutKind.Horizontal)
                .Select(cut => cut.Cut)
                .Select(
                    bounds => new HorizontalBarrier(
                        weights.ForHorizontalXYCutBounds(bounds),
                        y: (bounds.Top + bounds.Bottom) / 2,
                        xMin: bounds.Left,
                        xMax: bounds.Right,
                        source: BarrierType.XyCut
                    )
                )
        );
    }
}
