using System.Drawing;
using System.Globalization;

namespace Lornetec.PDF.Qpdf;

/// <summary>
///     Numeric and colour formatting for the text written into a PDF content
///     stream. The one place where a double becomes the decimal text that is
///     written into a content stream.
/// </summary>
internal static class PdfContentFormat
{
    /// <summary>
    ///     Formats a number for a PDF content stream: invariant culture, at most
    ///     four decimal places, as short as standard formatting allows. Whole
    ///     numbers carry no decimal point (<c>612</c>, not <c>612.0000</c>), and
    ///     fractional values keep their leading zero (<c>0.3922</c>).
    /// </summary>
    public static string Fmt(double v) => v.ToString("0.####", CultureInfo.InvariantCulture);

    /// <summary>
    ///     Formats a colour as the three 0..1 fractions of a PDF <c>rg</c>/<c>RG</c>
    ///     operator, <c>"r g b"</c> with a single separating space.
    /// </summary>
    public static string Rgb(Color c) =>
        $"{Fmt(c.R / 255.0)} {Fmt(c.G / 255.0)} {Fmt(c.B / 255.0)}";
}
