namespace Lornetec.PDF.PDFium.Dtos
{
    /// <summary>
    /// Contains the parameters needed for <see cref="PDFiumDocument.Page.RenderToBitmap(Dtos.BitmapRenderingParams)" />.
    /// Please note: PDFium uses 32-bit pixels, but be aware that its memory layout has alpha at the high
    /// bits instead of the low bits. PDFiumCore uses the convention "ARGB" to refer to the entire color,
    /// but be careful when reading from bitmap data buffers: if you read each pixel into memory and
    /// then reverse the bytes there, you will get "BGRA" byte ordering if you are on a little-endian
    /// machine, or "RGBA" byte ordering if you are on a big-endian machine. The display device in
    /// PDFiumCore will not flip this on little-endian machines as part of its other byte-flipping
    /// functions (see DIBTransferUint32Values).
    /// </summary>
    public class BitmapRenderingParams
    {
        private readonly int _WidthPixels;
        private readonly int _HeightPixels;
        /// <summary>
        /// Passed to the renderer to choose between grayscale and 32-bit output; the caller's
        /// buffer must match that format.
        /// </summary>
        private readonly bool _IsGrayscalePixelFormat;
        /// <summary>
        /// Points into caller-owned memory that must stay locked and alive for the whole render.
        /// </summary>
        private readonly nint _BitmapDataScan0;
        /// <summary>
        /// Row length in bytes, possibly padded past width times four; with a 32-bit pixel and
        /// width 100 it is at least 400.
        /// </summary>
        private readonly int _BitmapDataStride;
        private readonly PDFiumDocument.RenderingFlags _RenderingFlags;

        /// <summary>
        /// Instantiates an instance of the <see cref="BitmapRenderingParams"/> class.
        /// </summary>
        /// <param name="widthPixels">The width of the render area in pixels.</param>
        /// <param name="heightPixels">The height of the render area in pixels.</param>
        /// <param name="isGrayscalePixelFormat">Whether or not the Stride should be negative to avoid PDFium conversion.</param>
        /// <param name="bitmapDataScan0">
        /// A buffer containing the image data. The buffer should have size stride *
        /// height bytes.
        /// </param>
        /// <param name="bitmapDataStride">Line stride of the bitmap.</param>
        /// <param name="renderingFlags">
        /// Additional flags to control the rendering.
        /// </param>
        public BitmapRenderingParams(int widthPixels, int heightPixels, bool isGrayscalePixelFormat,
            nint bitmapDataScan0, int bitmapDataStride, PDFiumDocument.RenderingFlags renderingFlags)
        {
            _WidthPixels = widthPixels;
            _HeightPixels = heightPixels;
            _IsGrayscalePixelFormat = isGrayscalePixelFormat;
            _BitmapDataScan0 = bitmapDataScan0;
            _BitmapDataStride = bitmapDataStride;
            _RenderingFlags = renderingFlags;
        }

        /// <summary>
        /// The width of the render area in pixels.
        /// </summary>
        public int WidthPixels
        {
            get { return _WidthPixels; }
        }

        /// <summary>
        /// The height of the render area in pixels.
        /// </summary>
        public int HeightPixels
        {
            get { return _HeightPixels; }
        }

        /// <summary>
        /// The format of the render content.
        /// </summary>
        public bool IsGrayscalePixelFormat
        {
            get { return _IsGrayscalePixelFormat; }
        }

        /// <summary>
        /// A buffer containing the image data. The buffer should have size Stride *
        /// Height bytes. Note size of pixel is 32-bits but alpha bits are at the
        /// high end of the pixel, that is, 0xAABBGGRR; note they are in the low
        /// end of the pixel on an ARM.
        /// </summary>
        public nint BitmapDataScan0
        {
            get { return _BitmapDataScan0; }
        }

        /// <summary>
        /// Line stride of the bitmap.
        /// </summary>
        public int BitmapDataStride
        {
            get { return _BitmapDataStride; }
        }

        /// <summary>
        /// Additional flags to control the rendering.
        /// </summary>
        public PDFiumDocument.RenderingFlags RenderingFlags
        {
            get { return _RenderingFlags; }
        }
    }
}
