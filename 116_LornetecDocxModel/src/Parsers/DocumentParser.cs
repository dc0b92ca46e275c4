/*
 * Turns a w:document root element into a single Document, passing each child element to a shared
 * parser and keeping the root's namespace declarations.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Model.Parsers;

internal class DocumentParser : IParser
{
    private readonly IParser _globalParser;

    public DocumentParser(IParser globalParser)
    {
        _globalParser = globalParser;
    }

    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        Assert.That(element.Name == W.document, "element.Name == W.document");
        // This is a deferred query, so _globalParser parses the children only when the sequence is
        // enumerated.
        var content = element.Elements().SelectMany(e => _globalParser.Parse(e, part));
        var documentNamespaces = NamespaceDeclarations.From(element);
        yield return new Document(content, documentNamespaces);
    }
}
