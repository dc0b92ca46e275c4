/*
 * Builds the Endnotes collection from a w:endnotes root. Each child goes through the global parser
 * and is expected to yield Endnote items, and the root's namespace declarations are kept alongside
 * them.
 */
namespace Lornetec.Docx.Model.Parsers;

using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

using Schema.XNames;

internal class EndnotesParser : IParser
{
    private readonly IParser globalParser;

    public EndnotesParser(IParser globalParser)
    {
        this.globalParser = globalParser;
    }

    /// <inheritdoc cref="IParser.Parse"/>
    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        Assert.That(element.Name == W.endnotes, "element.Name == W.endnotes");

        // The Cast is deferred, so a child that yields anything but an Endnote fails only when the
        // collection is enumerated.
        var content = element.Elements().SelectMany(e => this.globalParser.Parse(e, part)).Cast<Endnote>();
        var namespaces = NamespaceDeclarations.From(element);
        yield return new Endnotes(content, namespaces);
    }
}
