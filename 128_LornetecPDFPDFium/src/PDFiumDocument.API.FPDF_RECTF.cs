/*
 * Float rectangle in PDFium's coordinate space, converted to and from the library's Rectangle
 * through a change-of-basis transform; edges are kept as given, so Top may lie below Bottom.
 */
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
            [StructLayout(LayoutKind.Sequential)]
            public class FPDF_RECTF
            {
                public float Left;
                public float Top;
                public float Right;
                public float Bottom;

                /// <summary>
                /// Math.Abs keeps sizes positive whatever the edge order, so Top 10 and Bottom 50
                /// give Height 40.
                /// </summary>
                public float Width => Math.Abs(Right - Left);
                public float Height => Math.Abs(Top - Bottom);

                public Rectangle AsRectangle(AffineTransform changeOfBasis)
                {
                    // Rectangle takes left, right, top, bottom rather than the field order, and
                    // sanity checks are skipped for whatever edges were read.
                    var rect = new Rectangle(Left, Right, Top, Bottom, ignoreSanityChecks: true);
                    return changeOfBasis * rect;
                }

                public static FPDF_RECTF FromRectangle(Rectangle rect, AffineTransform changeOfBasis)
                {
                    var (left, bottom) = changeOfBasis * rect.BottomLeftCorner;
                    var (right, top) = changeOfBasis * rect.TopRightCorner;

                    return new FPDF_RECTF
                    {
                        Left = left,
                        Bottom = bottom,
                        Right = right,
                        Top = top,
                    };
                }
            }
        }
    }
}
