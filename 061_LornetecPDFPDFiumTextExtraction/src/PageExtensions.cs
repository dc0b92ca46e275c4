using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    /// <summary>
    /// Page reads the text extraction needs, in Lornetec coordinates.
    /// </summary>
    public static class PageExtensions
    {
        /// <summary>The page's crop box in Lornetec coordinates.</summary>
        public static Rectangle PageBounds(this PDFiumDocument.Page page)
        {
            return page.ToLornetecCoordinates * page.CropBox;
        }

        /// <summary>
        /// The page's characters placed by the page rotation, so a rotated page reads as it is
        /// displayed.
        /// </summary>
        public static PDFiumDocument.TextCharacter[] GetTextCharactersForPageAccountingForPageRotation(this PDFiumDocument.Page page)
        {
            return Layering.TransformTextCharactersBy(page.PageRotationTransform, page.TextCharacters).ToArray();
        }
    }
}
