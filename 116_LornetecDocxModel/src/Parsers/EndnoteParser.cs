/*
 * Turns one w:endnote element into a single Endnote, sending each child element through the shared
 * global parser as block content. The id is read as an invariant-culture integer, and the optional
 * type attribute becomes a NotesType, left null when missing, empty or not recognised.
 */
namespace Lornetec.Docx.Model.Parsers;

using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Notes;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

using Schema.XNames;

internal class EndnoteParser : IParser
{
    private readonly IParser globalParser;

    public EndnoteParser(IParser globalParser)
    {
        this.globalParser = globalParser;
    }

    /// <inheritdoc cref="IParser.Parse"/>
    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        // Parse is an iterator, so this check runs only when the result is first enumerated, not
        // when Parse is called.
        Assert.That(element.Name == W.endnote, "element.Name == W.endnote");

        // Cast is deferred, so a child that parses to non-block content fails only when the
        // content is enumerated.
        var content = element.Elements().SelectMany(e => this.globalParser.Parse(e, part)).Cast<IBlockContent>();
        yield return new Endnote(content, ParseId(element), ParseType(element));
    }

    private static EndnoteId ParseId(IReadOnlyXElement element)
        => EndnoteId.From(int.Parse(element.Attribute(W.id).AssertNotNull().Value, System.Globalization.CultureInfo.InvariantCulture));

    private static NotesType? ParseType(IReadOnlyXElement a)
    {
        var attributeValue = a.Attribute(W.type)?.Value;
        if (string.IsNullOrEmpty(attributeValue))
        {
            return null;
        }

        return !StringEnumeration.TryParse<NotesType>(attributeValue!, true, out var result)
            ? null
            : result;
    }
}
