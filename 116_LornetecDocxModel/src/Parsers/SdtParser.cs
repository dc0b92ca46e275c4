/*
 * Builds a structured document tag node from a w:sdt element. Its sdtPr and sdtEndPr are parsed
 * into properties, and the children of the required sdtContent go through the global parser. A
 * revision is taken from the last sdtContent child. GetLevel walks up the parents to decide
 * whether the tag sits among blocks or inside a paragraph, which picks BlockSdtCore or
 * ParagraphSdtCore and the type the children are cast to. As an iterator, none of this runs until
 * the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers;

internal class SdtParser : IParser
{
    private readonly IParser _globalParser;

    public SdtParser(IParser globalParser)
    {
        _globalParser = globalParser;
    }

    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        Assert.That(element.Name == XNames.W.sdt, "element.Name == W.sdt");

        var properties = StylePropertyContainerParser.ParseSdtProperties(
            element.Element(XNames.W.sdtPr)
        );
        var endProperties = StylePropertyContainerParser.ParseSdtEndProperties(
            element.Element(XNames.W.sdtEndPr)
        );

        var childElement = element.Element(XNames.W.sdtContent).AssertNotNull();
        // This is lazy, so children are parsed and cast only when the chosen core enumerates them,
        // and a child not of the cast type then raises InvalidCastException.
        var children = childElement.Elements().SelectMany(e => _globalParser.Parse(e, part));

        var revision = ParseRevision(childElement);

        IDocxContent sdt = GetLevel(element) switch
        {
            Level.Block =>
                new BlockSdtCore(properties, endProperties, children.Cast<IBlockContent>())
                {
                    Revision = revision
                },
            Level.Paragraph =>
                new ParagraphSdtCore(properties, endProperties, children.Cast<IParagraphContent>())
                {
                    Revision = revision
                },
            _ => throw new ArgumentOutOfRangeException(nameof(element)),
        };

        yield return sdt;
    }

    private static Revision? ParseRevision(IReadOnlyXElement childElement)
    {
        // An empty sdtContent carries no revision.
        var lastChild = childElement.Elements().LastOrDefault();
        if (lastChild is null)
            return null;
        // The tag counts as revised only when its last child opens a customXml deletion or
        // insertion range; any other last child yields null.
        if (!lastChild.Name.IsAnyOf(XNames.W.customXmlDelRangeStart, XNames.W.customXmlInsRangeStart))
            return null;

        // A missing author becomes "unknown", while a missing date stays null.
        var author = lastChild.Attribute(XNames.W.author)?.Value ?? "unknown";
        var date = lastChild.Attribute(XNames.W.date)?.Value;
        if (lastChild.Name == XNames.W.customXmlDelRangeStart)
            return new Revision.Delete(author, date);
        return new Revision.Insert(author, date);
    }

    private static Level GetLevel(IReadOnlyXElement element)
    {
        var parentName = element.Parent.AssertNotNull().Name;
        if (parentName == XNames.W.p)
            return Level.Paragraph;
        if (parentName == XNames.W.tbl)
            return Level.Block;
        if (parentName == XNames.W.tr)
            return Level.Block;
        if (parentName == XNames.W.tc)
            return Level.Block;
        if (parentName == XNames.W.hyperlink)
            return Level.Paragraph;
        if (parentName == XNames.W.txbxContent)
            return Level.Block;
        if (parentName == XNames.W.body)
            return Level.Block;
        if (parentName == XNames.W.hdr)
            return Level.Block;
        if (parentName == XNames.W.ftr)
            return Level.Block;
        if (parentName == XNames.W.footnote)
            return Level.Block;
        if (parentName == XNames.W.comment)
            return Level.Block;
        if (parentName == XNames.W.endnote)
            return Level.Block;
        // For a nested tag the parent is the outer tag's sdtContent, so the outer tag's level is
        // used: an sdt inside an sdt inside w:p resolves to Paragraph.
        if (parentName == XNames.W.sdtContent)
            return GetLevel(element.Parent!.Parent.AssertNotNull());

        // Any parent not listed above, such as w:r, throws rather than defaulting to a level.
        throw new InvalidOperationException("unhandled sdt parent: " + parentName);
    }

    private enum Level
    {
        Block = 0,
        Paragraph = 1,
    }
}
