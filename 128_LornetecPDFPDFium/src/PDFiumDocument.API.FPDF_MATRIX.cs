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
            /// <para>The FPDF_MATRIX class can be used in the representation of affine transformations.</para>
            /// <para>For more details, see: https://en.wikipedia.org/wiki/Affine_transformation</para>
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public class FPDF_MATRIX
            {
                /// <summary>
                /// Fields are doubles here, unlike FPDF_MATRIXF, and follow the native order a to
                /// f.
                /// </summary>
                public double A;
                public double B;
                public double C;
                public double D;
                public double E;
                public double F;

                public AffineTransform AsAffineTransform(AffineTransform changeOfBasis, bool transpose = true)
                {
                    // It seems that the PDFium API sometimes returns the transposed
                    // of the affine transformation matrix. To cater with this computed
                    // the transpose. Since the matrix is 2D and the transpose of a 2D
                    // matrix with horizontal dimensions 2 and 3 is the same matrix
                    // with horizontal dimensions 3 and 2, we only need to swap the
                    // off-diagonal elements of the 2x2 "linear part" of the affine
                    // transformation matrix.
                    var transform = transpose
                        ? new AffineTransform((float) A, (float) C, (float) B, (float) D, (float) E, (float) F)
                        : new AffineTransform((float) A, (float) B, (float) C, (float) D, (float) E, (float) F);
                    // Each double is narrowed to float before building the transform, so large or
                    // very precise values lose digits.
                    return changeOfBasis * transform * changeOfBasis.Inverse;
                }
            }
        }
    }
}
