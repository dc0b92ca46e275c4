/*
 * Converts a PDFNet Rect into the shared Rectangle, passing its edges as x1, x2, y1, y2.
 */
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.Tuner.Steps;

internal static class RectExtensions
{
    public static Rectangle ToRectangle(this pdftron.PDF.Rect bbox) =>
        Rectangle.FromEdges(bbox.x1, bbox.x2, bbox.y1, bbox.y2);
}
