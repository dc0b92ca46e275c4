using Lornetec.Utilities.NetStandard.Geometry;
using System;

namespace Lornetec.PDF.Qpdf.Models
{
  /// <summary>
  /// Wraps a PDF rectangle <see cref="QPdfArray">{llx, lly, urx, ury}</see>.
  /// </summary>
  public sealed class QPdfRect
  {
    /// <summary>
    /// The original array is kept unmodified even when its corners are stored out of order.
    /// </summary>
    private readonly QPdfArray array;

    public double Llx => llx;
    public double Lly => lly;
    public double Urx => urx;
    public double Ury => ury;

    // Normalised: PDF rects aren't always stored in ascending order,
    // so the corners are normalised here.
    private readonly double llx;
    private readonly double lly;
    private readonly double urx;
    private readonly double ury;

    /// <summary>
    /// Width and Height use the normalised corners, so neither is ever negative.
    /// </summary>
    public double Width => Urx - Llx;
    public double Height => Ury - Lly;

    private QPdfRect(QPdfArray array, double llx, double lly, double urx, double ury)
    {
      this.array = array;

      this.llx = llx;
      this.lly = lly;
      this.urx = urx;
      this.ury = ury;
    }

    public static QPdfRect FromArray(QPdfArray array)
    {
      // Any length other than exactly four, including an empty array, is rejected.
      if (array.Length != 4)
      {
        throw new InvalidOperationException($"Invalid Rect array length: {array.Length}");
      }

      double llx = array[0].ReadNumber();
      double lly = array[1].ReadNumber();
      double urx = array[2].ReadNumber();
      double ury = array[3].ReadNumber();

      // The corners are swapped into order, so [100 200 0 0] reads back as 0, 0, 100, 200.
      double minLlx = Math.Min(llx, urx);
      double minLly = Math.Min(lly, ury);
      double maxUrx = Math.Max(llx, urx);
      double maxUry = Math.Max(lly, ury);

      return new QPdfRect(array, minLlx, minLly, maxUrx, maxUry);
    }

    /// <summary>
    /// This returns the array as it was read, not the normalised corner values.
    /// </summary>
    public QPdfArray GetHandle() => this.array;

    // Explicitly convert to a util Rect
    public static explicit operator Rect<double>(QPdfRect r) =>
      new Rect<double>(r.Llx, r.Lly, r.Urx, r.Ury);
  }
}
