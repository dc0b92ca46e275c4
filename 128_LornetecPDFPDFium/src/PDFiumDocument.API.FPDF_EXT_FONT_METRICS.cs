using System.Runtime.InteropServices;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// A structure containing font information given by <see cref="FPDFFont_GetMetrics_str" />.
            /// </summary>
            public struct FPDF_EXT_FONT_METRICS
            {
                /// <summary>
                /// <c>true</c> if it's bold; <c>false</c> if not bold. Note that it's only set true if the font weight
                /// is at least FW6 BOLD (600).
                /// </summary>
                [MarshalAs(UnmanagedType.U1)]
                public readonly bool is_bold;

                /// <summary>
                /// <c>true</c> if it's italic; <c>false</c> if it's not italic
                /// </summary>
                [MarshalAs(UnmanagedType.U1)]
                public readonly bool is_italic;

                /// <summary>
                /// <c>true</c> if it's embedded; <c>false</c> otherwise;
                /// </summary>
                [MarshalAs(UnmanagedType.U1)]
                public readonly bool is_embedded;

                /// <summary>
                /// <c>true</c> if it's one of the standard 14 fonts; <c>false</c> otherwise.
                /// </summary>
                [MarshalAs(UnmanagedType.U1)]
                public readonly bool is_standard_font;

                /// <summary>
                /// The ascender int from the font.
                /// </summary>
                public readonly int ascent;

                /// <summary>
                /// The descender int from the font.
                /// </summary>
                public readonly int descent;
            }
        }
    }
}
