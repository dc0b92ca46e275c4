using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.PDF.Common.Exports;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.ExportComparisonAsPdf;

/// <summary>
/// A class for adding bookmarks to a PDF file
/// </summary>
public static class PdfChangeAnnotator
{
    /// <summary>
    /// A function for adding bookmarks to the outline of a PDF file.
    /// </summary>
    /// <param name="document">The PDF file to be changed</param>
    /// <param name="anchors">The list of anchors to be added as bookmarks to the PDF</param>
    public static MemoryStream AddBookmarks(FilePath document, IEnumerable<ChangeAnchor> anchors)
    {
        using var qpdfDocument = QPdfDoc.Load(document);
        var qPdfOutlineBuilder = QPdfOutlineBuilder.ForDocument(qpdfDocument);
        
        // Existing outline entries are removed, so the result holds only the change bookmarks.
        qPdfOutlineBuilder.ClearAll();
        qPdfOutlineBuilder.SetOpenByDefault();
        // Heights come from the top of each MediaBox and are indexed by page, so anchor.PageIndex
        // must be within the page count.
        var pageHeights = qpdfDocument.EnumeratePages().Select(p => p.MediaBox).Select(mb => mb.Ury).ToList();
        foreach (var anchor in anchors)
        {
            var linkedTitle = AnnotationLinkFromAnchor(anchor);
            // PDF y grows upward from the bottom, while anchor Top counts down from the top, so it
            // is turned into a PDF height.
            var adjustedAnchorHeight = pageHeights[anchor.PageIndex] - anchor.Top;
            qPdfOutlineBuilder.AddChild(linkedTitle, anchor.PageIndex, adjustedAnchorHeight);
        }
        // The stream is returned still open, and the caller owns and disposes it.
        var stream = new MemoryStream();
        
        qpdfDocument.Save(stream, true, null);
        return stream;
    }

    /// <summary>
    /// A function for generating an annotation title from a change anchor.
    /// </summary>
    /// <param name="anchor">The <see cref="ChangeAnchor">change anchor</see> to describe</param>
    private static string AnnotationLinkFromAnchor(ChangeAnchor anchor)
    {
        string annotationType = anchor.ExportKind switch
        {
            ExportHighlightKind.Delete => "Del",
            ExportHighlightKind.Insert => "Ins",
            ExportHighlightKind.MoveFrom => "MoveFrom",
            ExportHighlightKind.MoveTo => "MoveTo",
            _ => throw new InvalidCaseException(anchor.ExportKind),
        };
        return $"{annotationType}: {EnquotedAndCroppedText(anchor.Text)}";
    }

    /// <summary>
    /// A function for enquoting a section of changed text. Crops a given string if greater than 20 characters
    /// </summary>
    /// <param name="text">The text to be cropped and enquoted</param>
    private static string EnquotedAndCroppedText(string text)
    {
        // Text longer than 20 is cut to 17 characters plus "...", so the result is at most 20
        // before quoting. For example, 25 characters give 17 plus "...".
        string finalText = text.Length > 20 ? $"{text[..17]}..." : text;
        return finalText.Enquote();
    }
}
