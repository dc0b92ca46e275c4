/*
 * Merges runs of adjacent rectangles that sit on roughly the same row and touch or nearly touch
 * horizontally into their bounding rectangles.
 */
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.Models.Primitives;

internal static class RectangleOptimiser
{
    public static IEnumerable<Lornetec.PDF.Common.Primitives.Rectangle> Compress(IEnumerable<Lornetec.PDF.Common.Primitives.Rectangle> rectangles)
    {
        var rowwiseRectangles = rectangles.AsReadOnlyList();
        // Exactly one rectangle is returned as given, without grouping.
        if (rowwiseRectangles.Count != 1)
        {
            return rowwiseRectangles
                .GroupAdjacent((a, b) =>
                {
                    if (a.VerticalOverlapRatio(b) < 0.5)
                        return false;

                    if (b.Left < a.Left)
                        return false;

                    // Joined when b starts less than 5 units past a's right edge; for example,
                    // a.Right 100 with b.Left 104 joins, but 105 does not.
                    return a.Right + 5 > b.Left;
                })
                .Select(Lornetec.PDF.Common.Primitives.Rectangle.BoundingRectangle);
        }

        return rowwiseRectangles;
    }
}
