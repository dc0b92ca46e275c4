/*
 * Turns markup-compatibility AlternateContent and Choice elements into model nodes. Each parser
 * asserts the element name, reads the optional Ignorable, MustUnderstand and ProcessContent values
 * (null when absent) and sends every child element back through the shared global parser,
 * gathering the results in order. AlternateContent becomes a run-level node under w:r and a
 * block-level node elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers;

internal class AlternateContentParser : IParser
{
    private readonly IParser _globalParser;

    public AlternateContentParser(IParser globalParser)
    {
        _globalParser = globalParser;
    }

    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element,
        IModelPartContext part)
    {
        Assert.That(element.Name == XNames.MC.AlternateContent,
            "element.Name == MC.AlternateContent");

        var ignorable = element.Attribute(XNames.MC.Ignorable)?.Value;
        var mustUnderstand = element.Attribute(XNames.MC.MustUnderstand)?.Value;
        var processContent = element.Attribute(XNames.MC.ProcessContent)?.Value;

        // ToArray runs the child parsing once, here, so the node holds a fixed array.
        var items = element.Elements()
            .SelectMany(e => _globalParser.Parse(e, part))
            .ToArray();

        // With no parent, the null falls to false through ??, so a root element yields a block
        // node.
        IDocxContent node = element.Parent?.Name.Equals(XNames.W.r) ?? false
            ? new RunAlternateContentCore(items, ignorable, mustUnderstand, processContent)
            : new BlockAlternateContentCore(items, ignorable, mustUnderstand, processContent);

        // Being an iterator, none of this body, the assertion included, runs until the caller
        // enumerates the result.
        yield return node;
    }
}

internal class AlternateContentChoiceParser : IParser
{
    private readonly IParser _globalParser;

    public AlternateContentChoiceParser(IParser globalParser)
    {
        _globalParser = globalParser;
    }

    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element,
        IModelPartContext part)
    {
        Assert.That(element.Name == XNames.MC.Choice,
            "element.Name == MC.Choice");

        // Requires is read with no namespace; a missing attribute fails the assertion.
        var requires = element.Attribute("Requires").AssertNotNull().Value;

        var ignorable = element.Attribute(XNames.MC.Ignorable)?.Value;
        var mustUnderstand = element.Attribute(XNames.MC.MustUnderstand)?.Value;
        var processContent = element.Attribute(XNames.MC.ProcessContent)?.Value;

        var items = element.Elements()
            .SelectMany(e => _globalParser.Parse(e, part))
            .ToArray();

        yield return new AlternateContentChoice(items, requires, ignorable,
            mustUnderstand, processContent);
    }
}
