using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Sweeper.Engine.Bundle;

/// <summary>A placeholder page, used wherever an input could not place a page of its own.</summary>
internal static class PlaceholderPage
{
    private const double FontSize = 14d;
    private const double Margin = 72d;

    /// <summary>
    /// Appends a page showing <paramref name="label"/>, matching the output's own
    /// presentation, with a file attachment named <paramref name="attachmentFileName"/>.
    /// Returns the page's index in the output.
    /// </summary>
    public static int Append(QPdfDoc doc, string label, string attachmentFileName, byte[] bytes)
    {
        (double width, double height) = BundlePageSize.MatchDocument(doc);
        // The file is embedded before the page is built so the attachment annotation can reference
        // it.
        QPdfFileSpec filespec = doc.EmbedFile(attachmentFileName, bytes);
        // The label sits one margin from the top-left corner, and the attachment icon sits just
        // below it.
        doc.NewPage(width, height)
            .DrawText(QPdfStandardFont.Helvetica, FontSize, Margin, height - Margin, label)
            .AddFileAttachment(Margin, height - Margin - 20, 90, height - Margin - 2, filespec, label)
            .AppendToDocument();
        // This is valid because the new page was appended last.
        return doc.PageCount - 1;
    }
}
