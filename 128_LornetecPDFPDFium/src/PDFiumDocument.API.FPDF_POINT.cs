using System.Runtime.InteropServices;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// A class containing coordinates for a point.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public class FPDF_POINT
            {
                /// <summary>
                /// the x coordinate, in device units.
                /// </summary>
                public double X;

                /// <summary>
                /// the y coordinate, in device units.
                /// </summary>
                public double Y;
            }
        }
    }
}
