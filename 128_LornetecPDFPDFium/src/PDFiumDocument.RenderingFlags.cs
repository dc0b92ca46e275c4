using System;

namespace Lornetec.PDF.PDFium
{
    // Carried over unchanged from PDFiumDocument.PageReference.cs, which stays out of the build (obfuscated).
    public partial class PDFiumDocument
    {
        /// <summary>
        /// Values are OR-combined into one render call; None (0) asks for default rendering with no
        /// option set.
        /// </summary>
        [Flags]
        public enum RenderingFlags
        {
            None                           = 0,
            /// <summary>
            /// Set if annotations are to be rendered.
            /// </summary>
            RenderAnnotations              = 0x01,
            /// <summary>
            /// Set if you want to let pdfium render text in a way that makes it ideal for text anti-aliasing (ClearType). This SHOULD NOT be used with anti-aliasing flags, and should only be used with DIBitmap formatted targets.
            /// </summary>
            OptimizeTextForLCDDisplay      = 0x02,
            DisableNativeTextOutput        = 0x04,
            /// <summary>
            /// Set if you want to render in 8-bit grayscale mode.
            /// </summary>
            Grayscale                      = 0x08,
            /// <summary>
            /// Set if you want to limit image cache size.
            /// </summary>
            LimitImageCacheSize            = 0x10,
            /// <summary>
            /// Set if you want to always use halftone for image stretching.
            /// </summary>
            ForceHalftoneImageStretching   = 0x20,
            /// <summary>
            /// Set if you want to render for printing.
            /// </summary>
            OptimizeForPrinting            = 0x40,
            /// <summary>
            /// The three anti-aliasing switches are independent bits, so text, images and paths can
            /// be toggled separately.
            /// </summary>
            DisableTextAntiAliasing        = 0x80,
            DisableImageAntiAliasing       = 0x100,
            DisablePathAntiAliasing        = 0x200,
            TransparentBackground          = 0x400
        }
    }
}
