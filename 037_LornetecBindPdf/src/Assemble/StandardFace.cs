using System.Collections.Concurrent;
using Lornetec.PDF.Qpdf;
using UglyToad.PdfPig.Fonts.AdobeFontMetrics;
using UglyToad.PdfPig.Fonts.Standard14Fonts;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// One of the PDF standard 14 faces: metrics from PdfPig's Standard14 set, used to
/// measure stamp text. WinAnsi-only.
/// </summary>
internal sealed class StandardFace
{
    /// <summary>
    /// Holds one face per base font name, shared across threads; under a race GetOrAdd may build a
    /// face twice but keeps only one.
    /// </summary>
    private static readonly ConcurrentDictionary<string, StandardFace> Cache = new();

    private readonly AdobeFontMetrics _metrics;
    private readonly string _baseFont;

    private StandardFace(string baseFont)
    {
        _baseFont = baseFont;
        _metrics = Standard14.GetAdobeFontMetrics(baseFont);
    }

    public string BaseFont => _baseFont;

    /// <summary>Typographic ascent of the face.</summary>
    public double Ascent => _metrics.Ascender;

    /// <summary>Typographic descent of the face, below the baseline.</summary>
    public double Descent => _metrics.Descender;

    public static StandardFace For(StampFont font, bool bold)
    {
        // Any font other than Times or Courier falls back to Helvetica.
        string baseFont = font switch
        {
            StampFont.Times => bold ? "Times-Bold" : "Times-Roman",
            StampFont.Courier => bold ? "Courier-Bold" : "Courier",
            _ => bold ? "Helvetica-Bold" : "Helvetica",
        };
        return Get(baseFont);
    }

    public static StandardFace Get(string baseFont)
        => Cache.GetOrAdd(baseFont, b => new StandardFace(b));

    /// <summary>Width in points at the given size. Glyphs missing from the metrics measure as 'question', else 500 units.</summary>
    public double Measure(string text, double size)
    {
        double width = 0;
        foreach (char c in text)
        {
            // Each character maps to its WinAnsi code and then to a glyph name, the same encoding
            // Encode writes.
            string glyph = UglyToad.PdfPig.Fonts.Encodings.WinAnsiEncoding.Instance.GetName(Lornetec.PDF.Qpdf.WinAnsiEncoding.ToByte(c));
            width += _metrics.CharacterMetrics.TryGetValue(glyph, out var m) ? m.Width.X
                : _metrics.CharacterMetrics.TryGetValue("question", out var q) ? q.Width.X : 500;
        }
        // Metric widths are in thousandths of the font size: 556 units at 12 pt is 6.672 pt.
        return width * size / 1000.0;
    }

    public static string Encode(string text) => PdfContentText.EncodeWinAnsi(text);
}
