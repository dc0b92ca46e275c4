/*
 * Draws a text field's string value directly into the page content as a single text line, using
 * the field's default appearance string or else the AcroForm's. A missing or non-string value
 * draws nothing but still counts as flattened.
 */
using System.Text.RegularExpressions;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf.AcroForms;

/// <summary>
/// Writes the field's value as simple content when an appearance stream is unavailable.
/// </summary>
internal static class AnnotationFallbackFlattener
{
    public static bool Flatten(
        QPdfDoc doc,
        QPdfPage page,
        IQPdfTerminalFieldDict field,
        IQPdfAnnotationDict annot)
    {
        var value = (field.Value as QPdfString)?.Value;
        if (value.IsNullOrEmpty())
            return true;

        var daString = (field.DefaultAppearance
                        ?? doc.AcroForm?.DefaultAppearance)?.Value
            ?? string.Empty;

        // The default resources are merged into the page resources so that the font named in the
        // appearance string resolves there.
        var dr = doc.AcroForm?.DefaultResources;
        if (dr is not null)
            page.GetOrCreateWritableResourceDictionary()
                .MergeWith(dr);

        daString = ZeroDaTextSizeDataContent(daString);
        var (x, y) = ApproximateFormFieldBounds(annot);
        page.AppendContent(
            PdfContentText.TextObject(daString, x, y, value));

        return true;


        static string ZeroDaTextSizeDataContent(string daString) =>
            // Replace the "0" size that auto resizes the text.
            Regex.Replace(daString, @"\b0(\s+Tf\b)", "12$1");

        static (double X, double Y) ApproximateFormFieldBounds(
            IQPdfAnnotationDict annot)
        {
            var rect = annot.Rect;
            // Rect [100 500 300 520] gives x = 102 and y = 507, a two-point left inset and three
            // points below the vertical middle.
            var x = rect.Llx + 2;
            var y = ((rect.Lly + rect.Ury) / 2) - 3;

            return (x, y);
        }
    }
}
