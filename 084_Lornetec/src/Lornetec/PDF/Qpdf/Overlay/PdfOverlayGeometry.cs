using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.PDF.Qpdf.Overlay;

/// <summary>
/// Page-relative geometry for content drawn over a PDF page: a transform from normalized
/// (top-left) coordinates to the PDF user space, plus the page's visible width and height in
/// those coordinates.
/// </summary>
public readonly struct PdfOverlayGeometry
{
    /// <summary>Maps normalized (top-left, rotation-applied) coordinates to PDF user space.</summary>
    public AffineTransform ToPdfCoordinates { get; }

    /// <summary>The page's visible width, with 90/270 degree rotations applied.</summary>
    public double Width { get; }

    /// <summary>The page's visible height, with 90/270 degree rotations applied.</summary>
    public double Height { get; }

    private PdfOverlayGeometry(AffineTransform toPdfCoordinates, double width, double height)
    {
        ToPdfCoordinates = toPdfCoordinates;
        Width = width;
        Height = height;
    }

    /// <summary>
    /// Builds the transform from the crop box and the rotation, but takes width and height from the
    /// visible box, so the two can differ when those boxes differ.
    /// </summary>
    public static PdfOverlayGeometry ForPage(QPdfPage page)
    {
        var rotation = NormalizeRotation(page.Rotate);
        var cropBox = page.CropBox;
        // Normalizing keeps the rectangle valid when the crop box corners are stored in reverse
        // order.
        var pageRect = Rectangle.FromEdges(
            left: cropBox.Llx, right: cropBox.Urx, top: cropBox.Ury, bottom: cropBox.Lly,
            ignoreSanityChecks: true);

        // The change of basis maps PDF space to top-left coordinates; its inverse goes the other
        // way, as overlays need.
        var toPdfCoordinates = PageCoordinates.GetChangeOfBasisTransform(rotation, pageRect).Inverse;
        var visibleBox = page.VisibleBox;
        var width = visibleBox.MaxX - visibleBox.MinX;
        var height = visibleBox.MaxY - visibleBox.MinY;

        // 90/270 rotations swap the width and height.
        return rotation is 1 or 3
            ? new PdfOverlayGeometry(toPdfCoordinates, height, width)
            : new PdfOverlayGeometry(toPdfCoordinates, width, height);
    }

    /// <summary>
    /// Normalizes the page rotation in degrees to one of 0-3 (multiples of 90 degrees).
    /// </summary>
    private static int NormalizeRotation(int normalRotationDegrees) => ((normalRotationDegrees / 90 % 4) + 4) % 4;
}
