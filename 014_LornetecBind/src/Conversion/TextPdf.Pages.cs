using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Bind.Conversion;

public static partial class TextPdf
{
    // A4 in points, one-inch margins, 10 pt Courier on a 12 pt line.
    private const double PageWidth = 595.28;
    private const double PageHeight = 841.89;
    private const double Margin = 72;
    private const double FontSize = 10;
    private const double Leading = 12;

    // Courier advances 0.6 em per character, so a line holds a fixed number of characters.
    private static readonly int Columns = (int)((PageWidth - 2 * Margin) / (FontSize * 0.6));
    private static readonly int Rows = (int)((PageHeight - 2 * Margin) / Leading);

    /// <summary>Writes <paramref name="text"/> as a PDF: monospaced lines, tabs to every eighth column,
    /// long lines wrapped, as many A4 pages as the lines fill (at least one).</summary>
    public static void ToPdf(string text, string output, string workDir,
        CancellationToken ct, ConvertProgress? progress = null)
    {
        var lines = Lines(text);
        var pages = Math.Max(1, (lines.Count + Rows - 1) / Rows);

        using var doc = QPdfDoc.CreateEmpty();
        for (var p = 0; p < pages; p++)
        {
            ct.ThrowIfCancellationRequested();
            var page = doc.NewPage(PageWidth, PageHeight);
            var first = p * Rows;
            for (var r = 0; r < Rows && first + r < lines.Count; r++)
            {
                // Blank lines draw nothing; the row still takes its place.
                if (lines[first + r].Length == 0) continue;
                page.DrawText(QPdfStandardFont.Courier, FontSize,
                    Margin, PageHeight - Margin - FontSize - r * Leading, lines[first + r]);
            }
            page.AppendToDocument();
            progress?.At((p + 1.0) / pages);
        }

        using var stream = File.Create(output);
        doc.Save(stream);
    }

    /// <summary>The printed lines: CR, LF and CRLF each end a line, tabs expand, and lines wider than the
    /// page break at the column limit.</summary>
    private static List<string> Lines(string text)
    {
        var lines = new List<string>();
        foreach (var raw in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            var expanded = new System.Text.StringBuilder();
            foreach (var c in raw)
            {
                if (c == '\t')
                    expanded.Append(' ', 8 - expanded.Length % 8);
                else if (!char.IsControl(c))
                    expanded.Append(c);
            }
            var line = expanded.ToString();
            do
            {
                lines.Add(line.Length > Columns ? line[..Columns] : line);
                line = line.Length > Columns ? line[Columns..] : "";
            }
            while (line.Length > 0);
        }
        return lines;
    }
}
