/*
 * Builds one Paragraph model from a w:p element. Any revision on the paragraph mark is first split
 * out of w:pPr/w:rPr. The remaining properties are parsed into paragraph and paragraph-mark
 * styles, which are deduplicated through the shared ParseState. Every other child element is
 * handed to the global parser, and adjacent text and math text items with the same style and
 * revision are merged. Optional tracking attributes for numbering values, abstract numbering ids,
 * numbering paths, paragraph indexes and revision paragraph ids are copied onto the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Lornetec.Docx.Model.Content;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.Model.Parsers;

/// <summary>
/// Parses &lt;p&gt; WordprocessingML element and it's content.
/// </summary>
internal class ParagraphParser : IParser
{
    /// <summary>
    /// Dispatcher for each child element. Everything it yields must implement IParagraphContent, or
    /// the Cast below throws InvalidCastException when ToList enumerates it.
    /// </summary>
    private readonly IParser globalParser;
    private readonly ContentRevisionFactory ContentRevisionFactory;
    private readonly ParseState state;

    public ParagraphParser(IParser globalParser, ParseState state)
    {
        this.globalParser = globalParser;
        this.state = state;
        // Built from the same ParseState as this parser, so revision parsing works against the
        // state shared by the whole parse.
        ContentRevisionFactory = new(state);
    }

    /// <summary>
    /// Explicit interface implementation that yields exactly one Paragraph per w:p element.
    /// </summary>
    IEnumerable<IDocxContent> IParser.Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        yield return Parse(element, part);
    }

    private Paragraph Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        Assert.That(element.Name == XNames.W.p, "element.Name == W.p");

        // When the paragraph has no w:pPr, both the properties and the marker revision come back
        // null.
        var (pPr, paragraphMarkerRevision) = GetParagraphProperties(element.Element(XNames.W.pPr));

        var paragraphPropertiesResult = StylePropertyContainerParser.ParseParagraphProperties(pPr);
        // Equal property sets are mapped to one shared instance by the shared ParseState.
        var paragraphStyle = state.Deduplicate(paragraphPropertiesResult.ParagraphStyle);
        var paragraphMarkerStyle = state.Deduplicate(paragraphPropertiesResult.ParagraphMarkerStyle);

        // w:pPr is skipped because it was already consumed above. ToList runs the lazy pipeline
        // once, so the child parsing and merging happen here and not on each later enumeration.
        var content = element
            .Elements()
            .Where(e => e.Name != XNames.W.pPr)
            .SelectMany(e => globalParser.Parse(e, part))
            .Cast<IParagraphContent>()
            .MergeConsecutiveTextWithSameStyleAndRevision()
            .MergeConsecutiveMathTextWithSameStyleAndRevision()
            .ToList();

        // Each of these attributes is optional, and a missing one leaves the property null.
        var previousNumberingValue = element.Attribute(DR.previousNumberingValue)?.Value;
        var currentNumberingValue = element.Attribute(DR.currentNumberingValue)?.Value;

        var previousAbstractNumId = element.Attribute(DR.previousAbstractNumId)?.Value;
        var currentAbstractNumId = element.Attribute(DR.currentAbstractNumId)?.Value;

        var previousNumPath = element.Attribute(DR.previousNumPath)?.Value;
        var currentNumPath = element.Attribute(DR.currentNumPath)?.Value;

        // Parses with the invariant culture, so "12" gives 12 on any machine. A missing attribute
        // passes null, which makes TryParse fail.
        static bool TryParseInt(string? text, out int value) =>
            int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);

        // For example, paragraphIndex="abc" yields null rather than throwing. The value variable
        // is reused by the second parse.
        var originalParagraphIndex = TryParseInt(element.Attribute(DR.originalParagraphIndex)?.Value, out int value) ?
            (int?)value : null;
        var currentParagraphIndex = TryParseInt(element.Attribute(DR.paragraphIndex)?.Value, out value) ?
            (int?)value : null;

        return new Paragraph(content)
        {
            Style = paragraphStyle,
            ParagraphMarkerStyle = paragraphMarkerStyle,
            SectionStyle = paragraphPropertiesResult.SectionStyle,
            ParagraphMarkerRevision = paragraphMarkerRevision,
            PreviousNumberingValue = previousNumberingValue,
            CurrentNumberingValue = currentNumberingValue,
            PreviousAbstractNumId = previousAbstractNumId,
            CurrentAbstractNumId = currentAbstractNumId,
            PreviousNumPath = previousNumPath,
            CurrentNumPath = currentNumPath,
            OriginalParagraphIndex = originalParagraphIndex,
            CurrentParagraphIndex = currentParagraphIndex,
            RevisionParaId = element.Attribute(DR.revisionParaId)?.Value,
            MarkRevisionParaId = element.Attribute(DR.markRevisionParaId)?.Value
        };
    }

    /// <summary>
    /// Extracts the paragraph marker revision from the paragraph properties.
    /// Returns a copy of the properties without the revision element, together with the parsed revision.
    /// </summary>
    private (IReadOnlyXElement element, Revision? revision) GetParagraphProperties(IReadOnlyXElement? element)
    {
        // The marker revision lives in the run properties of the paragraph mark. Without w:rPr,
        // the properties are returned unchanged.
        var rPr = element?.Element(XNames.W.rPr);
        if (rPr is null)
        {
            return (element, null);
        }

        // Only del, ins, moveFrom and moveTo children mark a revision. Other formatting children
        // alone leave the element untouched.
        var hasNew = rPr.Elements().Any(e => e.Name.IsAnyOf(XNames.W.del, XNames.W.ins, XNames.W.moveFrom, XNames.W.moveTo));
        if (!hasNew)
        {
            return (element, null);
        }

        // The clone keeps the source XML unchanged. For example, with rPr holding w:ins and w:b,
        // the returned copy keeps w:b and the revision comes from w:ins. Only the first matching
        // child in document order is removed, so any second one stays in the copy.
        var originalElement = element!.Clone();
        var revisionElement = originalElement
            .Element(XNames.W.rPr)!
            .Elements()
            .First(e => e.Name.IsAnyOf(XNames.W.del, XNames.W.ins, XNames.W.moveFrom, XNames.W.moveTo));
        revisionElement.Remove();

        return (originalElement, ContentRevisionFactory.ParseRevision(revisionElement));
    }
}
