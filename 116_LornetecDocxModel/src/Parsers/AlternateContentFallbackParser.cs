/*
 * Parses an mc:Fallback element by giving each child element to the shared global parser and
 * flattening all results, in document order, into one AlternateContentFallback. Because Parse is
 * an iterator, none of this runs until the caller enumerates it.
 */
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers;

internal class AlternateContentFallbackParser : IParser
{
    IParser _globalParser;

    public AlternateContentFallbackParser(IParser globalParser)
    {
        _globalParser = globalParser;
    }

    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext? part)
    {
        Assert.That(element.Name == XNames.MC.Fallback, "element.Name == MC.Fallback");

        // ToArray parses every child before the single result is yielded.
        var contentFallback = element
            .Elements()
            .SelectMany(e => _globalParser.Parse(e, part))
            .ToArray();

        yield return new AlternateContentFallback(contentFallback);
    }
}
