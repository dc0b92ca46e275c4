using Lornetec.PDF.Qpdf;
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// A PDF matrix [a b c d e f], mapping (x, y) to (a x + c y + e, b x + d y + f).
/// <see cref="Then"/> composes in PDF order: <c>m.Then(n)</c> applies m first, then n.
/// </summary>
internal readonly record struct Affine(double A, double B, double C, double D, double E, double F)
{
    public static Affine Identity { get; } = new(1, 0, 0, 1, 0, 0);

    /// <summary>The matrix of a PdfPig transformation.</summary>
    public static Affine Of(UglyToad.PdfPig.Core.TransformationMatrix m) =>
        new(m.A, m.B, m.C, m.D, m.E, m.F);

    /// <summary>The matrix a cm operator's six operands give.</summary>
    public static Affine Of(ContentOp op) =>
        new(op.Num(0), op.Num(1), op.Num(2), op.Num(3), op.Num(4), op.Num(5));

    /// <summary>The matrix a six-number PDF array holds; null when the array is missing or malformed.</summary>
    public static Affine? Of(QPdfArray? array)
    {
        if (array is null || array.Length != 6)
        {
            return null;
        }

        double[] v = new double[6];
        for (int i = 0; i < 6; i++)
        {
            if (array[i] is not (QPdfInteger or QPdfReal))
            {
                return null;
            }
            v[i] = array[i].ReadNumber();
        }
        return new Affine(v[0], v[1], v[2], v[3], v[4], v[5]);
    }

    /// <summary>This matrix followed by <paramref name="next"/>.</summary>
    public Affine Then(Affine next) => new(
        A * next.A + B * next.C,
        A * next.B + B * next.D,
        C * next.A + D * next.C,
        C * next.B + D * next.D,
        E * next.A + F * next.C + next.E,
        E * next.B + F * next.D + next.F);

    /// <summary>The inverse matrix, or null when this one is singular.</summary>
    public Affine? Inverse()
    {
        double det = A * D - B * C;
        if (det == 0 || double.IsNaN(det) || double.IsInfinity(det))
        {
            return null;
        }
        return new Affine(
            D / det,
            -B / det,
            -C / det,
            A / det,
            (C * F - D * E) / det,
            (B * E - A * F) / det);
    }

    public (double X, double Y) Apply(double x, double y) => (A * x + C * y + E, B * x + D * y + F);

    public PdfPoint Apply(PdfPoint p)
    {
        var (x, y) = Apply(p.X, p.Y);
        return new PdfPoint((float)x, (float)y);
    }

    /// <summary>The unit square (an image's own space) mapped through this matrix.</summary>
    public Quad UnitSquare() => Apply(Quad.FromRect(0, 0, 1, 1));

    public Quad Apply(Quad q) => new(Apply(q.P0), Apply(q.P1), Apply(q.P2), Apply(q.P3));

    /// <summary>The largest factor by which the matrix stretches any direction (its largest singular value).</summary>
    public double MaxScale
    {
        get
        {
            double s = A * A + B * B + C * C + D * D;
            double det = A * D - B * C;
            double root = Math.Sqrt(Math.Max(0, s * s / 4 - det * det));
            return Math.Sqrt(s / 2 + root);
        }
    }
}
