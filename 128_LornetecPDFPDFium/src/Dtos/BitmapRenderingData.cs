using System;

namespace Lornetec.PDF.PDFium.Dtos
{
    /// <summary>
    /// Data class to hold a native desired rendering output.
    /// </summary>
    public class BitmapRenderingData
        : IDisposable
    {
        /// <summary>
        /// Disposing this object disposes the source bitmap that owns the buffer, so the buffer
        /// must not be used afterwards.
        /// </summary>
        private readonly IDisposable _SourceBitmap;
        private readonly nint _Buffer;
        private readonly int _Height;
        private readonly int _Stride;

        /// <summary>
        /// Instantiates an instance of the <see cref="BitmapRenderingData"/> class.
        /// </summary>
        public BitmapRenderingData(nint buffer, int height, int stride, IDisposable sourceBitmap)
        {
            _SourceBitmap = sourceBitmap;
            _Buffer = buffer;
            _Height = height;
            _Stride = stride;
        }

        /// <summary>
        /// A pointer to the memory buffer into which rendering is drawn.
        /// </summary>
        public nint Buffer
        {
            get { return _Buffer; }
        }

        /// <summary>
        /// Height of the desired image (pixels).
        /// </summary>
        public int Height
        {
            get { return _Height; }
        }

        /// <summary>
        /// Stride of the desired image (pixels).
        /// </summary>
        public int Stride
        {
            get { return _Stride; }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // No finalizer is declared here; this only suppresses one a derived class might add.
            GC.SuppressFinalize(this);
            _SourceBitmap.Dispose();
        }
    }
}
