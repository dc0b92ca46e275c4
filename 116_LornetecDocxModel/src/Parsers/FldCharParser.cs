/*
 * Maps a w:fldChar element to a FldChar. Its type is parsed case-insensitively into FldCharType,
 * and the lock and dirty on/off attributes become booleans.
 */
namespace Lornetec.Docx.Model.Parsers;

using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

using Schema.XNames;

internal class FldCharParser : IParser
{
    /// <inheritdoc cref="IParser.Parse"/>
    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        Assert.That(element.Name == W.fldChar, "element.Name == W.fldChar");

        // Enum.Parse throws ArgumentException when the value names no FldCharType member.
        var fldCharType = Enum.Parse<FldCharType>(element.Attribute(W.fldCharType).AssertNotNull().Value, true);
        var fldLock = element.Attribute(W.fldLock).StOnOffToBool();
        var dirty = element.Attribute(W.dirty).StOnOffToBool();
        var fldData = element.Element(W.fldData);
        yield return new FldChar(fldCharType, fldLock, dirty, fldData);
    }
}
