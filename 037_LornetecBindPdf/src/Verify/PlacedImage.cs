namespace Lornetec.Bind.Pdf.Verify;

using Lornetec.Bind.Text;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Tokens;
using PdfPoint = Lornetec.Bind.Text.PdfPoint;

/// <summary>
/// A drawn image: its quad on the page, its bytes, and how wide a pixel lands there.
/// </summary>
internal sealed partial record PlacedImage(Quad Quad, byte[] Bytes, float Pixel, float PaintReach,
    int Width, int Height,
    DictionaryToken Dict, Affine? UnitToUser, IndirectReference? XObject = default)
{
    /// <summary>
    /// Filled on first read of Picture and reused afterwards.
    /// </summary>
    byte[]? picture;

    /// <summary>The image's pixels, computed once from <see cref="Dict"/> and <see cref="Bytes"/> on first use.</summary>
    public byte[] Picture => picture ??= ImagePixels(Dict, Bytes);

    /// <summary>The size of one pixel measured across each of the quad's four edges.</summary>
    public float[] PixelAcrossEdges()
    {
        // Phi is the area of the parallelogram spanned by edges P0→P1 and P0→P3.
        float Phi = MathF.Abs((Quad.P1.X - Quad.P0.X) * (Quad.P3.Y - Quad.P0.Y)
             - (Quad.P1.Y - Quad.P0.Y) * (Quad.P3.X - Quad.P0.X));
        // Area divided by an edge length gives the height across that edge; dividing by the pixel
        // count gives one pixel. Example: a 100×50 quad at 200×100 pixels gives 5000/100/100 = 0.5
        // and 5000/50/200 = 0.5.
        float Beside = Phi / Math.Max(1e-6f, Distance(Quad.P0, Quad.P1)) / Math.Max(1, Height);
        float Along = Phi / Math.Max(1e-6f, Distance(Quad.P1, Quad.P2)) / Math.Max(1, Width);
        return [Beside, Along, Beside, Along];
    }

    internal static float Distance(PdfPoint A, PdfPoint B)
        => MathF.Sqrt((B.X - A.X) * (B.X - A.X) + ((B.Y - A.Y) * (B.Y - A.Y)));
}
