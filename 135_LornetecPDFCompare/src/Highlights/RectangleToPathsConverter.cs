/*
 * Turns a rectangle into a polygon subpath through its four corners.
 */
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.Compare.Changes;

namespace Lornetec.PDF.Compare.Highlights
{
    public static class RectangleToPathsConverter
    {
        public static Subpath RectangleToSubpath(RectangleInformation rectangle)
        {
            Point START = new Point(rectangle.Left, rectangle.Top);
            Point TR = new Point(rectangle.Right, rectangle.Top);
            Point BR = new Point(rectangle.Right, rectangle.Bottom);
            Point BL = new Point(rectangle.Left, rectangle.Bottom);

            // The corners go top-left, top-right, bottom-right, bottom-left, so the outline runs
            // around the rectangle without crossing itself.
            Point[] points = { START, TR, BR, BL };

            return SubpathBuilder.CreatePolygonThroughPoints(points);
        }
    }
}
