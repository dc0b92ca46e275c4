using System;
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
            /// A class containing coordinates and sizes for a rectangle.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public class FPDF_RECT
            {
                /// <summary>
                /// The x-axis value for the left edge of the rectangle.
                /// </summary>
                public double Left;
                /// <summary>
                /// Top, Right and Bottom follow Left in this order because the sequential layout
                /// must match the native struct field order.
                /// </summary>
                public double Top;
                public double Right;
                public double Bottom;

                /// <summary>
                /// Absolute differences keep Width and Height non-negative when Top is below
                /// Bottom, as in a y-up space.
                /// </summary>
                public double Width => Math.Abs(Right - Left);
                public double Height => Math.Abs(Top - Bottom);
            }
        }
    }
}
