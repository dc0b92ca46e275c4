/*
 * Holds a rendered page as row-major BGRA bytes, four per pixel, together with the page-to-pixel
 * mapping supplied by its renderer.
 */
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Pdf.Verify;

/// <summary>BGRA pixels with their page-to-device mapping.</summary>
internal sealed class Raster
{
    private readonly Func<PdfPoint, (int X, int Y)> toDevice;

    public Raster(int width, int height, byte[] bgra, Func<PdfPoint, (int, int)> toDevice)
    {
        Width = width;
        Height = height;
        Bgra = bgra;
        this.toDevice = toDevice;
    }

    public int Width { get; }
    public int Height { get; }
    public byte[] Bgra { get; }

    public (int X, int Y) ToDevice(PdfPoint p) => toDevice(p);
    /// <summary>
    /// Maps the quad's corners in P0 to P3 order.
    /// </summary>
    public (int X, int Y)[] ToDevice(Quad q) =>
        [ToDevice(q.P0), ToDevice(q.P1), ToDevice(q.P2), ToDevice(q.P3)];
}
