/*
 * Reads the id of a w:endnoteReference element and yields one EndnoteReference to the endnote with
 * that id.
 */
namespace Lornetec.Docx.Model.Parsers;

using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

using Schema.XNames;

public class EndnoteReferenceParser : IParser
{
    /// <inheritdoc cref="IParser.Parse"/>
    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        Assert.That(element.Name == W.endnoteReference, "element.Name == W.endnoteReference");

        // Invariant culture keeps the parse of an id such as "3" independent of the machine's
        // locale, and a non-numeric id makes int.Parse throw.
        var content = int.Parse(element.Attribute(W.id).AssertNotNull().Value, System.Globalization.CultureInfo.InvariantCulture);
        yield return new EndnoteReference(EndnoteId.From(content));
    }
}
