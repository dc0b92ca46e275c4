using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lornetec.Bind.Conversion;
using Lornetec.Bind.Text;
using Lornetec.Docx.Layout;
using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Rendering;
using Lornetec.Docx.Rendering.Pdf;

namespace Lornetec.Bind.Pdf.Assemble;

internal static partial class FrontMatterRenderer
{
    /// <summary>
    /// Lays out and renders one front-matter DOCX to <paramref name="fileName"/> in the work folder, and finds where
    /// each index row landed. Pages are counted from 0 and areas are in PDF user space.
    /// </summary>
    private static FrontMatterLayout Render(byte[] docx, FrontMatterRequest request, IReadOnlyList<IndexLine> lines,
        string workDir, string fileName, Action<double>? progress, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var result = new LayoutPipeline().Layout(new MemoryStream(docx));
        var path = Path.Combine(workDir, fileName);
        new PdfRenderer().Render(result, path,
            new PdfRenderingOptions { Progress = progress is null ? null : new LayoutFraction(progress) }, ct);
        progress?.Invoke(1);

        var rows = IndexRows(result, request, lines);
        // Without an index the pages are all cover; without a cover they are all index.
        var coverPages = request.Cover is null ? 0 : result.Pages.Count;
        var spill = request.Index is null ? 0 : Math.Max(0, result.Pages.Count - FrontMatterDocx.IndexTables(request, lines.Count));
        if (!Unscrubbed.Value) Scrub(path, workDir);
        return new FrontMatterLayout(path, result.Pages.Count, coverPages, rows) { IndexSpill = spill };
    }

    /// <summary>
    /// Each entry line's table row as laid out. The index tables hold a header row and then the lines in order, so the
    /// lines are handed out to the tables' later rows in document order; a repeated header row matches no line.
    /// </summary>
    private static List<IndexRow> IndexRows(LayoutResult result, FrontMatterRequest request, IReadOnlyList<IndexLine> lines)
    {
        var rows = new List<IndexRow>();
        if (request.Index is not { } index) return rows;
        var pagesColumn = FrontMatterDocx.Columns(index).IndexOf(IndexColumn.Pages);
        var lineOf = new Dictionary<object, IndexLine>(ReferenceEqualityComparer.Instance);
        var tables = new HashSet<object>(ReferenceEqualityComparer.Instance);
        var next = 0;
        for (var p = 0; p < result.Pages.Count; p++)
        {
            var page = result.Pages[p];
            var height = page.Bounds.Height;
            foreach (var table in page.Body.OfType<TableFrame>())
            {
                if (tables.Add(table.Table))
                    foreach (var row in table.Table.Rows.Skip(1))
                        if (next < lines.Count) lineOf[row] = lines[next++];
                foreach (var row in table.Rows)
                {
                    if (!lineOf.TryGetValue(row.Source, out var line) || line.EntryId is null) continue;
                    var cell = pagesColumn < 0 ? null : row.Cells.FirstOrDefault(c => c.StartColumn == pagesColumn);
                    rows.Add(new IndexRow(line.EntryId, p, Flip(row.Bounds.X, row.Bounds.Y, row.Bounds.Width, row.Bounds.Height, height))
                    {
                        PagesCell = cell is null ? null : Flip(cell.Bounds.X, cell.Bounds.Y, cell.Bounds.Width, cell.Bounds.Height, height),
                    });
                }
            }
        }
        return rows;
    }

    /// <summary>A layout rectangle (top-left origin, y downwards) in PDF user space (bottom-left origin).</summary>
    private static Extent Flip(double x, double y, double width, double height, double pageHeight) =>
        new(x, pageHeight - (y + height), x + width, pageHeight - y);
}
