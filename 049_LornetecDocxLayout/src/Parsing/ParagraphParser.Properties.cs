using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

internal static partial class ParagraphParser
{
    /// <summary>
    /// A paragraph's property cascade (§17.7.2): document defaults, the table style's paragraph
    /// layer, the paragraph style chain (pStyle, or the default paragraph style), the numbering
    /// level the result names, then the paragraph's own direct pPr. Returns the resolved delta,
    /// the effective numbering reference, the resolved style id, and the style chain's run layer
    /// that the paragraph's runs and mark are resolved over.
    /// </summary>
    private static (ParagraphPropertiesDelta Paragraph, NumberingReference? Numbering, string StyleId, RunPropertiesDelta RunLayer)
        ResolveParagraphProperties(OpenXmlElement? properties, ParseContext ctx, TableStyleParagraphContext? tableStyle)
    {
        var direct = ParagraphPropertiesDelta.Read(properties);
        var styleId = properties?.GetFirstChild<ParagraphStyleId>()?.Val?.Value;

        // The numbering can come from the style chain or from the paragraph itself, so the chain is
        // resolved once to find it, then again with the numbering level layered in.
        var (paragraph, run, resolvedStyleId) = ctx.StyleResolver.ResolveParagraph(styleId, tableStyle?.Paragraph, tableStyle?.Run);
        paragraph.Overlay(direct);
        var numbering = paragraph.EffectiveNumbering;
        if (numbering is { } reference && ctx.Numbering.GetLevel(reference.NumId, reference.Level) is { } level)
        {
            (paragraph, run, resolvedStyleId) = ctx.StyleResolver.ResolveParagraph(
                styleId, tableStyle?.Paragraph, tableStyle?.Run, ParagraphPropertiesDelta.FromNumberingLevel(level));
            paragraph.Overlay(direct);
        }

        return (paragraph, numbering, resolvedStyleId, run);
    }
}
