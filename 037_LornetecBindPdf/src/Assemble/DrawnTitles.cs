using System.Text;
using Lornetec.Bind.Text;
using Lornetec.Docx.Layout;
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Rendering.Pdf;
using UglyToad.PdfPig;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// What each title cell shows when the page is drawn: the lines the layout engine draws into
/// it when the front matter is rendered as a .docx.
/// </summary>
internal static class DrawnTitles
{
    /// <summary>Hebrew, Arabic and related scripts (U+0590..U+08FF) and their presentation forms
    /// (U+FB1D..U+FDFF, U+FE70..U+FEFF).</summary>
    public static bool IsRightToLeft(char c) =>
        c is >= '\u0590' and <= '\u08FF' or >= '\uFB1D' and <= '\uFDFF' or >= '\uFE70' and <= '\uFEFF';

    /// <summary>NFKD compatibility-decomposed with all whitespace removed -- the normal form the
    /// letters match on.</summary>
    public static string Normal(string s) => Nfkd.Of(new string(s.Where(c => !char.IsWhiteSpace(c)).ToArray()));

    /// <summary>What each cell holding right-to-left text shows, keyed by cell.</summary>
    public static IReadOnlyDictionary<TitleCell, IReadOnlyList<string>> Of(
        IEnumerable<TitleCell> cells, PaperSize paper, string workDir, CancellationToken ct)
    {
        // Distinct lays each cell out only once. The layout puts one cell per page, so page i+1
        // belongs to unique[i].
        var unique = cells.Where(c => c.Text.Any(IsRightToLeft)).Distinct().ToList();
        // With no right-to-left cells, the result is an empty map and the layout engine never
        // runs.
        if (unique.Count == 0) return new Dictionary<TitleCell, IReadOnlyList<string>>();
        var engine = new LayoutPipeline();
        var result = engine.Layout(new MemoryStream(FrontMatterDocx.Cells(paper, unique)));
        var pdf = Path.Combine(workDir, $"titles-{Guid.NewGuid():N}.pdf");
        // The temporary PDF is deleted even when rendering, opening or the page check throws.
        try
        {
            new PdfRenderer().Render(result, pdf, null, ct);
            using var doc = PdfDocument.Open(pdf);
            // If the page count differs from the cell count, pairing pages with cells by index
            // would give cells the wrong lines.
            if (doc.NumberOfPages != unique.Count)
                throw new InvalidOperationException(
                    $"{unique.Count} title cells laid out on {doc.NumberOfPages} pages");
            return unique.Select((cell, i) => (cell, lines: LinesOf(doc.GetPage(i + 1).Letters)))
                .ToDictionary(t => t.cell, t => t.lines);
        }
        finally { File.Delete(pdf); }
    }

    /// <summary>A cell's letters, one line per baseline, top line first, empty lines dropped.</summary>
    private static IReadOnlyList<string> LinesOf(IReadOnlyList<UglyToad.PdfPig.Content.Letter> letters)
    {
        var rows = new List<(double Y, StringBuilder Sb)>();
        foreach (var l in letters)
        {
            // A letter starts a new row when its baseline is at least half its point size (at
            // least 0.5) from the last row's baseline. For 12pt letters, baselines 5pt apart share
            // a row and 6pt apart do not. Only the last row is compared.
            if (rows.Count == 0 || Math.Abs(rows[^1].Y - l.StartBaseLine.Y) >= Math.Max(1, l.PointSize) / 2)
                rows.Add((l.StartBaseLine.Y, new StringBuilder()));
            rows[^1].Sb.Append(l.Value);
        }
        // PDF y grows upward, so the highest baseline comes first.
        return rows.OrderByDescending(x => x.Y).Select(x => Normal(x.Sb.ToString())).Where(s => s.Length > 0)
            .ToList();
    }
}
