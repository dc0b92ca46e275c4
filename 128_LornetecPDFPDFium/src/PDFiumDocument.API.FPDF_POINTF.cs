using System.Runtime.InteropServices;
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// A class containing floating point coordinates for a point.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public class FPDF_POINTF
            {
                /// <summary>
                /// the x coordinate, in device units.
                /// </summary>
                public float X;

                /// <summary>
                /// the y coordinate, in device units.
                /// </summary>
                public float Y;

                /// <summary>
                /// The point is mapped through the change of basis before it reaches the native
                /// side, so callers pass points in their own space, not the engine's.
                /// </summary>
                public static FPDF_POINTF FromPoint(Point point, AffineTransform changeOfBasis)
                {
                    var convertedPoint = changeOfBasis * point;
                    // Coordinates are narrowed to float here; values beyond float precision lose
                    // digits.
                    return new FPDF_POINTF
                    {
                        X = convertedPoint.X,
                        Y = convertedPoint.Y,
                    };
                }
            }
        }
    }
}
