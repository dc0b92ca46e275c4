using PdfPrimitive = Lornetec.PDF.Common.Primitives;

namespace Lornetec.Docx.ChangeList.Models.Primitives;

/// <summary>
/// A position on a page, in page coordinates (Y grows downward).
/// </summary>
public sealed record Point(double X, double Y)
{
    public static Point FromPdfPrimitive(PdfPrimitive.Point point) => new(point.X, point.Y);
}
