using PdfPrimitive = Lornetec.PDF.Common.Primitives;

namespace Lornetec.Docx.ChangeList.Models.Primitives;

/// <summary>
/// An axis-aligned box on a page given by its top-left and bottom-right corners. Page coordinates
/// grow downward, so Top is the smaller Y.
/// </summary>
public sealed record Rectangle(Point TopLeft, Point BottomRight)
{
    public double Left => TopLeft.X;
    public double Top => TopLeft.Y;
    public double Right => BottomRight.X;
    public double Bottom => BottomRight.Y;
    public double Width => Right - Left;
    public double Height => Bottom - Top;
    public Point Center => new(0.5 * (Left + Right), 0.5 * (Top + Bottom));

    /// <summary>
    /// Edges count as inside.
    /// </summary>
    public bool Contains(Point point) =>
        point.X >= Left && point.X <= Right && point.Y >= Top && point.Y <= Bottom;

    public static Rectangle FromCorners(Point topLeft, Point bottomRight) => new(topLeft, bottomRight);

    public static Rectangle FromPdfPrimitive(PdfPrimitive.Rectangle rectangle) =>
        new(new Point(rectangle.Left, rectangle.Top), new Point(rectangle.Right, rectangle.Bottom));

    public PdfPrimitive.Rectangle ToPdfPrimitive() => new(Left, Right, Top, Bottom);
}
