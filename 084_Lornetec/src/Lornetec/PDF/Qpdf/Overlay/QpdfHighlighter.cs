using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Qpdf.Models;
using Path = Lornetec.PDF.Common.Drawing.Path;

namespace Lornetec.PDF.Qpdf.Overlay;

/// <summary>Draws paths over the pages of a PDF and produces the resulting bytes.</summary>
public static class QpdfHighlighter
{
    /// <summary>
    /// Draws each page's paths over the source and returns the resulting bytes.
    /// </summary>
    public static byte[] GetHighlightedBytes(
        PDFContentSource source,
        IEnumerable<(int PageNumber1Indexed, Path Path)> paths,
        CancellationToken? cancellationToken = null)
    {
        // The document stays open until the bytes have been written to the output stream.
        using var doc = OpenDocument(source);

        var builder = QPdfOverlayBuilder.ForDocument(doc);
        // Grouping sends each page's paths to the builder in one call; an empty sequence just
        // saves the document unchanged.
        foreach (var pageGroup in paths.GroupBy(item => item.PageNumber1Indexed))
        {
            // Cancellation is checked only between pages, never during a page's drawing or the
            // save.
            cancellationToken?.ThrowIfCancellationRequested();
            builder.DrawPaths(pageGroup.Key, pageGroup.Select(item => item.Path));
        }

        using var output = new MemoryStream();
        doc.Save(output);
        return output.ToArray();
    }

    private static QPdfDoc OpenDocument(PDFContentSource source)
    {
        return source.HasFilePath
            ? QPdfDoc.Load(source.FilePath)
            : QPdfDoc.Load(new MemoryStream(source.GetBytes()), name: "highlight source");
    }
}
