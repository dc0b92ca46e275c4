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
            public class FPDF_MATRIXF
            {
                /// <summary>
                /// The six fields follow the native order a, b, c, d, e, f; the sequential layout
                /// depends on it.
                /// </summary>
                public float A;
                public float B;
                public float C;
                public float D;
                public float E;
                public float F;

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
                        ? new AffineTransform(A, C, B, D, E, F)
                        : new AffineTransform(A, B, C, D, E, F);
                    // The transform is conjugated by the change of basis, so it acts on caller
                    // coordinates: map in, apply, map back.
                    return changeOfBasis * transform * changeOfBasis.Inverse;
                }

                public static FPDF_MATRIXF FromAffineTransform(AffineTransform transform, AffineTransform changeOfBasis, bool transpose = true)
                {
                    // This applies the same conjugation as AsAffineTransform so a round trip with
                    // equal basis and transpose settings returns the original transform.
                    var converted = changeOfBasis * transform * changeOfBasis.Inverse;

                    var matrix = new FPDF_MATRIXF
                    {
                        A = converted.M11,
                        B = converted.M12,
                        C = converted.M21,
                        D = converted.M22,
                        E = converted.OffsetX,
                        F = converted.OffsetY
                    };

                    // The transpose flag must match the one used when reading, otherwise B and C
                    // come back swapped.
                    if (transpose)
                    {
                        // Take the transpose as with AsAffineTransform().
                        (matrix.B, matrix.C) = (matrix.C, matrix.B);
                    }

                    // For example, M12 = 2 and M21 = 3 with transpose give B = 3 and C = 2.
                    return matrix;
                }
            }
        }
    }
}
