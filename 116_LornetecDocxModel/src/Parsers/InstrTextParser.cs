/*
 * Wraps the text of a w:instrText or w:delInstrText element in an InstrText, so inserted and
 * deleted field instructions are parsed the same way.
 */
namespace Lornetec.Docx.Model.Parsers;

using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

using Schema.XNames;

internal class InstrTextParser : IParser
{
    /// <inheritdoc cref="IParser.Parse"/>
    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        Assert.That(element.Name.IsAnyOf(W.instrText, W.delInstrText), "element.Name.IsAnyOf(W.instrText, W.delInstrText)");

        yield return new InstrText(element.Value);
    }
}
