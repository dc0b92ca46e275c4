using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.PDFium.Utilities;

/// <summary>
/// Utility classes for manipulating linear algebra objects meant to work out
/// of the box with the PDFium native DLL.
/// </summary>
public static class LinAlg
{
    /// <summary>
    /// Give a transformation which takes the coordinate system in which a character
    /// is defined (e.g. the first quadrant, x to the right, y up) to page
    /// coordinates (first quadrant, x to the right, y up). This
    /// transformation is affine and not just linear, because the crop box usually does
    /// not begin at the origin. This transformation should not be confused with the PDF
    /// transformation, nor should it be confused with a transformation which takes bitmap
    /// coordinates to page coordinates (in the latter case, the "following y is down"
    /// feature seems to come into play).
    /// </summary>
    /// <param name="pageRotation">The PDF page rotation property</param>
    /// <param name="rawCropBox">PDF crop box, without any of the black magic that PDFium
    /// might add</param>
    public static AffineTransform GetChangeOfBasisTransform(
        PageRotation pageRotation,
        Rectangle rawCropBox)
    {
        // The page rotation enum values 0 to 3 are passed as quarter-turn counts.
        return PageCoordinates.GetChangeOfBasisTransform(
            (int)pageRotation, rawCropBox);
    }
}
