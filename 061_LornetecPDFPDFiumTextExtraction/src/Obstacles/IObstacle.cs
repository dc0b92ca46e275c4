/*
 * Describes an obstacle by its colour, start and end points, length, bounding rectangle and string
 * form.
 */
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.PDFiumTextExtraction.Obstacles
{
    public interface IObstacle
    {
        System.Drawing.Color Color { get; }
        Point StartPoint { get; }
        Point EndPoint { get; }
        double Length { get; }
        Rectangle Bounds { get; }
        string ToString();
    }
}
