namespace Lornetec.PDF.PDFium.Dtos
{
    /// <summary>
    /// Contains the parameters needed for <see cref="PDFiumDocument.Page.RenderToGraphics(Dtos.GraphicsRenderingParams)" />.
    /// </summary>
    public class GraphicsRenderingParams
    {
        /// <summary>
        /// A native device context handle owned by the caller, which must keep it valid during
        /// rendering.
        /// </summary>
        private readonly nint _HDC;
        /// <summary>
        /// Start offsets are in device pixels and mark the top-left corner of the render area.
        /// </summary>
        private readonly int _StartX;
        private readonly int _StartY;
        private readonly int _WidthPixels;
        private readonly int _HeightPixels;
        private readonly PDFiumDocument.RenderingFlags _RenderingFlags;

        /// <summary>
        /// Instantiates an instance of the <see cref="GraphicsRenderingParams"/> class.
        /// </summary>
        /// <param name="hDC">Handle to a device context.</param>
        /// <param name="startX">Left of device context.</param>
        /// <param name="startY">Top of device context.</param>
        /// <param name="widthPixels">The width of the render area in pixels.</param>
        /// <param name="heightPixels">The height of the render area in pixels.</param>
        /// <param name="renderingFlags">
        /// Additional flags to control the rendering.
        /// </param>
        public GraphicsRenderingParams(nint hDC, int startX, int startY,
            int widthPixels, int heightPixels, PDFiumDocument.RenderingFlags renderingFlags)
        {
            _HDC = hDC;
            _StartX = startX;
            _StartY = startY;
            _WidthPixels = widthPixels;
            _HeightPixels = heightPixels;
            _RenderingFlags = renderingFlags;
        }

        /// <summary>
        /// Handle to a device context.
        /// </summary>
        public nint HDC
        {
            get { return _HDC; }
        }

        /// <summary>
        /// Left of device context.
        /// </summary>
        public int StartX
        {
            get { return _StartX; }
        }

        /// <summary>
        /// Top of device context.
        /// </summary>
        public int StartY
        {
            get { return _StartY; }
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
        /// Additional flags to control the rendering.
        /// </summary>
        public PDFiumDocument.RenderingFlags RenderingFlags
        {
            get { return _RenderingFlags; }
        }
    }
}
