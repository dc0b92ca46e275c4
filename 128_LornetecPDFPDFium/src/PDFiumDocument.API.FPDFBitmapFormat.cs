/*
 * Bitmap pixel formats numbered 1 to 4; no member is zero, so a default value matches none of
 * them.
 */
namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// Bit options to FPDFBitmap
            /// </summary>
            public enum FPDFBitmapFormat
            {
                FPDFBitmap_Gray = 1,
                FPDFBitmap_BGR = 2,
                FPDFBitmap_BGRx = 3,
                FPDFBitmap_BGRA = 4,
            }
        }
    }
}
