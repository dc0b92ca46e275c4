/*
 * Flags a document as likely OCR output when the paragraphs in its main part carry many distinct
 * "spacing before" values.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Preprocessing;

internal static class PdfCompatModeDetector
{
    public static bool IsLikelyOcrOutput(DocxDocument document)
    {
        var paragraphs = document.MainDocxPart.XRoot.Descendants(XNames.W.p).ToList();

        var beforeSpacingValues = paragraphs
            .Select(static paragraph => paragraph.Element(XNames.W.pPr)?.Element(XNames.W.spacing)?.Attribute(XNames.W.before)?.Value)
            .WhereNotNull()
            .Distinct()
            .ToList();

        // The threshold is the larger of 10 and 40% of the paragraph count. For example, 50
        // paragraphs need more than 20 distinct values.
        return beforeSpacingValues.Count > System.Math.Max(10, paragraphs.Count * 0.4f);
    }
}
