/*
 * Parses a w:smartTag into a SmartTag that holds its children, parsed by the global parser,
 * together with its element label and uri.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers;

internal class SmartTagParser : IParser
{
    private readonly IParser _globalParser;

    public SmartTagParser(IParser globalParser)
    {
        _globalParser = globalParser;
    }

    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        Assert.That(element.Name == XNames.W.smartTag, "element.Name == W.smartTag");

        // A missing element attribute gives an empty label, while a missing uri stays null.
        var label = element.Attribute(XNames.W.element)?.Value ?? string.Empty;
        var uri = element.Attribute(XNames.W.uri)?.Value;
        // The children are parsed into an array on enumeration, and each must be IParagraphContent
        // or the cast throws.
        yield return new Content.SmartTag(
            element.Elements()
                .SelectMany(e => _globalParser.Parse(e, part))
                .Cast<IParagraphContent>()
                .ToArray(),
                label,
                uri
        );
    }
}
