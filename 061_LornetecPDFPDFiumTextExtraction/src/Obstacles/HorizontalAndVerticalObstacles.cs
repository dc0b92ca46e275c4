/*
 * Bundles a list of horizontal obstacles with a list of vertical ones, so both travel together as
 * one read-only value.
 */
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.PDFiumTextExtraction.Obstacles;

public readonly struct HorizontalAndVerticalObstacles(
    IReadOnlyList<HorizontalObstacle> horizontalObstacles,
    IReadOnlyList<VerticalObstacle> verticalObstacles
)
{
    public IReadOnlyList<HorizontalObstacle> HorizontalObstacles { get; } = horizontalObstacles;
    public IReadOnlyList<VerticalObstacle> VerticalObstacles { get; } = verticalObstacles;
}
