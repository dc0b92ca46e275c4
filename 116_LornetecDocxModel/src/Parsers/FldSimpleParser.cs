/*
 * Maps a w:fldSimple element to a SimpleField. The field holds the required instruction text, the
 * lock and dirty flags, any fldData element, and the paragraph content that the global parser
 * builds from the children.
 */
namespace Lornetec.Docx.Model.Parsers;

using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

using Schema.XNames;

internal class FldSimpleParser : IParser
{
    private readonly IParser globalParser;

    public FldSimpleParser(IParser globalParser)
    {
        this.globalParser = globalParser;
    }

    /// <inheritdoc cref="IParser.Parse"/>
    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        Assert.That(element.Name == W.fldSimple, "element.Name == W.fldSimple");

        var instr = element.Attribute(W.instr).AssertNotNull().Value;
        var fldLock = element.Attribute(W.fldLock).StOnOffToBool();
        var dirty = element.Attribute(W.dirty).StOnOffToBool();
        var fldData = element.Element(W.fldData);
        // Every child element goes through the global parser. The deferred Cast to
        // IParagraphContent fails on enumeration if any result is not paragraph content.
        var content = element.Elements().SelectMany(e => this.globalParser.Parse(e, part)).Cast<IParagraphContent>();
        yield return new SimpleField(instr, content, fldLock, dirty, fldData);
    }
}
