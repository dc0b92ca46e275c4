using System.Globalization;
using System.Text;

namespace Lornetec.PDF.Qpdf;

/// <summary>
/// Builds content-stream text objects for the standard (WinAnsi-encoded) fonts. Each snippet is
/// wrapped in q/Q so its text state does not leak into later content.
/// </summary>
public static class PdfContentText
{
    /// <summary>
    /// Text at (x, y) in the named font resource, e.g. <c>/F1 12 Tf 72 700 Td (Hi) Tj</c>.
    /// </summary>
    public static string ShowText(string fontName, double size, double x, double y, string text) =>
        $"q\nBT\n{fontName} {PdfContentFormat.Fmt(size)} Tf\n{PdfContentFormat.Fmt(x)} {PdfContentFormat.Fmt(y)} Td\n{EncodeWinAnsi(text)} Tj\nET\nQ";

    /// <summary>
    /// Text drawn as outlines only (render mode 1) with the given stroke width, placed by the text
    /// matrix.
    /// </summary>
    public static string OutlinedText(string fontName, double size, double strokeWidth, TextMatrix matrix, string text) =>
        $"q\n{PdfContentFormat.Fmt(strokeWidth)} w\nBT\n{fontName} {PdfContentFormat.Fmt(size)} Tf\n1 Tr\n" +
        $"{PdfContentFormat.Fmt(matrix.A)} {PdfContentFormat.Fmt(matrix.B)} {PdfContentFormat.Fmt(matrix.C)} " +
        $"{PdfContentFormat.Fmt(matrix.D)} {PdfContentFormat.Fmt(matrix.E)} {PdfContentFormat.Fmt(matrix.F)} Tm\n" +
        $"{EncodeWinAnsi(text)} Tj\nET\nQ";

    /// <summary>
    /// Text at (x, y) using a form field's default appearance string (font, size and colour
    /// operators); an empty appearance string is left out.
    /// </summary>
    public static string TextObject(string defaultAppearance, double x, double y, string text)
    {
        var sb = new StringBuilder("q\nBT\n");
        if (!string.IsNullOrWhiteSpace(defaultAppearance))
            sb.Append(defaultAppearance).Append('\n');
        sb.Append(PdfContentFormat.Fmt(x)).Append(' ').Append(PdfContentFormat.Fmt(y)).Append(" Td\n");
        sb.Append(EncodeWinAnsi(text)).Append(" Tj\nET\nQ");
        return sb.ToString();
    }

    /// <summary>
    /// The text as a PDF literal string of WinAnsi bytes, parentheses included: ( ) and \ are
    /// escaped, bytes outside printable ASCII are written as octal escapes, and characters with no
    /// WinAnsi glyph become '?'.
    /// </summary>
    public static string EncodeWinAnsi(string text)
    {
        var sb = new StringBuilder(text.Length + 2);
        sb.Append('(');
        foreach (var ch in text)
        {
            var b = WinAnsiEncoding.ToByte(ch);
            switch (b)
            {
                case (byte)'(':
                case (byte)')':
                case (byte)'\\':
                    sb.Append('\\').Append((char)b);
                    break;
                case >= 0x20 and <= 0x7E:
                    sb.Append((char)b);
                    break;
                default:
                    sb.Append('\\').Append(Convert.ToString(b, 8).PadLeft(3, '0'));
                    break;
            }
        }
        sb.Append(')');
        return sb.ToString();
    }
}
