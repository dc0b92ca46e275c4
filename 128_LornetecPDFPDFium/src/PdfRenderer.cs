using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.Versioning;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFium
{
    /// <summary>
    /// For rendering a PDF page to display somehow, such as an image.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static class PdfRenderer
    {
        /// <summary>
        /// Renders the p D f page.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="widthPixels">Desired width of the rendered image [pixels].</param>
        /// <param name="heightPixels">Desired height of the rendered image [pixels].</param>
        /// <returns>Rendered image of the page. Good practice is to have the return value of this method inside of a using statement.</returns>
        public static Bitmap RenderToBitmap(PDFiumDocument document,
            int pageIndex, int widthPixels, int heightPixels)
        {
            // Disposing the page at the end of this block releases the native page handle; the
            // returned bitmap does not depend on it.
            using (PDFiumDocument.Page page = document.Pages[pageIndex])
            {
                const PDFiumDocument.RenderingFlags renderingFlags
                    = PDFiumDocument.RenderingFlags.OptimizeTextForLCDDisplay;

                // Guards the page against disposal while the native renderer writes into the
                // locked buffer.
                using (page.PreventDispose())
                {
                    // Always false here, so the bitmap keeps the default pixel format and the
                    // renderer is told so.
                    bool grayscale = renderingFlags.GetIsGrayscalePixelFormat();

                    Bitmap bitmap = GetNewBitmap(grayscale, widthPixels, heightPixels);
                    try
                    {
                        // The lock rectangle must match the size given to the renderer, or it
                        // would write past the locked rows.
                        BitmapData bitmapData
                            = bitmap.LockBits(new Rectangle(0, 0, widthPixels, heightPixels), ImageLockMode.ReadWrite,
                                bitmap.PixelFormat)
                                .AssertNotNull();

                        try
                        {
                            nint bufferPtr = bitmapData.Scan0;
                            int stride = bitmapData.Stride;

                            // Scan0 and Stride are only valid while the bits stay locked, so
                            // rendering must happen before UnlockBits.
                            page.RenderToBitmap(new(
                                widthPixels, heightPixels, grayscale, bufferPtr, stride, renderingFlags
                            ));
                        }
                        finally
                        {
                            // Unlocking in finally keeps the bitmap usable for disposal even when
                            // rendering throws.
                            bitmap.UnlockBits(bitmapData);
                        }
                    }
                    catch
                    {
                        // On failure the bitmap is disposed here, since the caller never receives
                        // it; on success the caller owns it.
                        bitmap.Dispose();
                        throw;
                    }

                    return bitmap;
                }
            }
        }

        /// <summary>
        /// The grayscale flag is ignored, so every bitmap uses the default pixel format.
        /// </summary>
        private static Bitmap GetNewBitmap(bool grayscale, int widthPixels, int heightPixels)
        {
            return new Bitmap(widthPixels, heightPixels);
        }

        private static bool GetIsGrayscalePixelFormat(this PDFiumDocument.RenderingFlags input)
        {
            return false;
        }
    }
}
