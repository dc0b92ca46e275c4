/*
 * Finds the size of a document's first page as a PgSz, based on the file type: DOCX files use the
 * first pgSz inside any sectPr, and PDF files use the first page's MediaBox. Any other file type
 * returns null.
 */
using System.Linq;

using Lornetec.Docx.Format;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Schema;
using XNames = Lornetec.Docx.Schema.XNames;
using Lornetec.PDF.Qpdf;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.PDFCompare;

internal static class PageSizeResolver
{
    public static PgSz GetFirstPageSize(FilePath path)
    {
        if (path.IsDocx()) return ReadFromDocx(path);
        if (path.IsPdf()) return ReadFromPdf(path);
        return null;
    }

    private static PgSz ReadFromDocx(FilePath path)
    {
        using var doc = DocxDocument.Open(path);
        // Walks every sectPr in document order and takes the first one that has a pgSz child, so a
        // missing pgSz in an earlier section is skipped; null if none has one.
        var sectPr = doc.MainDocxPart.XRoot.AssertNotNull()
            .Descendants(XNames.W.sectPr)
            .Select(sp => sp.Element(XNames.W.pgSz))
            .FirstOrDefault(e => e != null);
        return sectPr is null ? null : PgSz.From(sectPr);
    }

    private static PgSz ReadFromPdf(FilePath path)
    {
        using var doc = QPdfDoc.Load(path);

        var page = doc.EnumeratePages().First();
        var rect = page.MediaBox;

        var width = rect.Width;
        var height = rect.Height;

        // Account for pages rotated 90/270 via /Rotate
        var rotate = ((page.Rotate % 360) + 360) % 360;
        if (rotate is 90 or 270)
        {
            (width, height) = (height, width);
        }

        // PDF points to twips at 20 twips per point, e.g. a 612 pt width gives 12240.
        var widthTwips  = (int)System.Math.Round(width  * 20.0);
        var heightTwips = (int)System.Math.Round(height * 20.0);

        // Square pages count as portrait.
        var orient = widthTwips > heightTwips ? PageOrientation.Landscape : PageOrientation.Portrait;
        return new PgSz(widthTwips, heightTwips, orient, null);
    }
}
