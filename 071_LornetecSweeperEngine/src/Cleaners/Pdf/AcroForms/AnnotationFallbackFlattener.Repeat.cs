/*
 * Draws a field's string value as plain page text when no appearance stream is used, and returns
 * true even when there is nothing to draw.
 */
using System.Text.RegularExpressions;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf.AcroForms;

internal static class AnnotationFallbackFlattener
{
    public static bool Flatten (QPdfDoc doc, QPdfPage page, IQPdfTerminalFieldDict field, IQPdfAnnotationDict annot)
    {
        var text = (field.Value as QPdfString)?.Value;
        if (text.IsNullOrEmpty())
            return true;

        // A font size of zero becomes 12, so "/Helv 0 Tf 0 g" turns into "/Helv 12 Tf 0 g".
        var da = NormalizeZeroFont ((field.DefaultAppearance ?? doc.AcroForm?.DefaultAppearance)?.Value ?? string.Empty);

        var fallbackRes = doc.AcroForm?.DefaultResources;
        if (fallbackRes != null)
        {
            // The defaults are merged in so that the font named in the appearance string resolves
            // from the page.
            var pageRes = page.GetOrCreateWritableResourceDictionary();
            pageRes.MergeWith (fallbackRes);
        }

        // Text starts 2 units right of the left edge, on a baseline 3 units below the rectangle's
        // vertical midpoint.
        var content = PdfContentText.TextObject (da, annot.Rect.Llx + 2, (annot.Rect.Lly + annot.Rect.Ury) / 2.0 - 3, text);
        page.AppendContent (content);
        return true;
    }

    private static string NormalizeZeroFont (string da)
        => Regex.Replace (da, "\\b0(\\s+Tf\\b)", "12$1");
}
