using System;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// Various flags that change the behaviour of the PDF renderer.
            /// </summary>
            [Flags]
            public enum RenderingFlags
            {
                /// <summary>
                /// None is zero, so a HasFlag(None) check is always true; test for it with
                /// equality.
                /// </summary>
                None = 0, // mutually exclusive with other Flags.

                /// <summary>Set if annotations are to be rendered.</summary>
                ANNOT = 0x01,

                /// <summary>Set if using text rendering optimized for LCD display. This flag will only
                /// take effect if anti-aliasing is enabled for text.
                /// </summary>
                LCD_TEXT = 0x02,

                /// <summary>Don't use the native text output available on some platforms</summary>
                NO_NATIVETEXT = 0x04,

                /// <summary>Grayscale output.</summary>
                GRAYSCALE = 0x08,

                /// <summary>Set if exceptions are not to be caught.</summary>
                NO_CATCH = 0x100,

                /// <summary>Limit image cache size.</summary>
                RENDER_LIMITEDIMAGECACHE = 0x200,

                /// <summary>
                /// Force a halftone for smoothing (turns off default anti-aliasing).
                /// </summary>
                RENDER_FORCEHALFTONE = 0x400,

                /// <summary>Render for printing</summary>
                PRINTING = 0x800,

                /// <summary>Set to disable anti-aliasing on text. This flag will also
                /// disable LCD optimization for text rendering.</summary>
                RENDER_NO_SMOOTHTEXT = 0x1000,

                /// <summary>Set to disable anti-aliasing on images.</summary>
                RENDER_NO_SMOOTHIMAGE = 0x2000,

                /// <summary>Set to disable anti-aliasing on paths. </summary>
                RENDER_NO_SMOOTHPATH = 0x4000,

                /// <summary>Set whether to render in a reverse Byte order,
                /// this flag only takes effect when using platform
                /// rendering on some platforms.</summary>
                REVERSE_BYTE_ORDER = 0x10,
            }
        }
    }
}
