using System.Runtime.InteropServices;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// A class containing size information.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public class FPDF_SIZE
            {
                /// <summary>
                /// horizontal size (width).
                /// </summary>
                public double Width;

                /// <summary>
                /// vertical size (height).
                /// </summary>
                public double Height;

                /// <summary>
                /// Width and Height are passed through unchanged as doubles, so no change of basis
                /// is applied here, unlike the point and rectangle conversions.
                /// </summary>
                public Size ToSize() => new Size(Width, Height);
            }
        }
    }
}
