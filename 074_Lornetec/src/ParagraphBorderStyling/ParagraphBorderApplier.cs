/*
 * Walks every paragraph in all content part roots and resolves its effective paragraph properties
 * through the main document part's style cache. Paragraphs whose resolved properties already hold
 * a border or shading are left unchanged. Each other paragraph gets a paragraph border with one
 * single-line FFFFFF entry, in the fourth constructor position, applied to its own style.
 */
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Utilities.NetStandard.Extensions;

namespace ParagraphBorderStyling;

/// <summary>
///     Gives every paragraph without an effective border or shading a white single-line paragraph border.
/// </summary>
internal static class ParagraphBorderApplier
{
    public static void ApplyParagraphBorders(DocxModel docx)
    {
        // One cache, taken from the main document part, serves paragraphs from every content part
        // root.
        var styleCache = docx.MainDocumentPart.EffectiveStyleCache;

        docx.ContentPartRoots.SelectMany(p => p.Descendants<Paragraph>())
            .ForEach(p => ApplyParagraphBorder(p, styleCache));
    }

    private static void ApplyParagraphBorder(Paragraph paragraph, EffectiveStyleCache styleCache)
    {
        var effectiveProperties = styleCache.GetEffectiveParagraphProperties(paragraph);

        // Either property on its own is enough to skip the paragraph.
        if (effectiveProperties.Contains<PBdr>() || effectiveProperties.Contains<Shd>())
            return;

        var border = new PBdr(null,
                              null,
                              null,
                              new Border("single", "FFFFFF", null, null, null, 0, null, null, null),
                              null,
                              null);

        paragraph.SetStyle(paragraph.Style.WithProperty(border));
    }
}
