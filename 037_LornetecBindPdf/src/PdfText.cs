using System.Text;

namespace Lornetec.Bind.Pdf;

// PDF string decoding. ActualText and /Alt are text strings: PDFDocEncoding, or
// UTF-16BE behind a <FE FF> byte-order mark. The bytes survive in Latin-1, so the
// mark is detectable here and the decode is exact.
internal static class PdfText
{
    public static string Decode(string raw)
    {
        if (raw.Length < 2 || raw[0] != '\u00FE' || raw[1] != '\u00FF')
            return raw;
        return Encoding.BigEndianUnicode.GetString(Encoding.Latin1.GetBytes(raw.Substring(2)));
    }
}
