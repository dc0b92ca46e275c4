#nullable disable

using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs;

/// <summary>
///     Handles break tags as differentiated on their type.
/// </summary>
internal class BreakCodec : BasicTagCodec
{
    public BreakCodec(SpecialCharacterManager characterManager, XName name) : base(characterManager, name)
    {
    }

    protected override string GetTagHash(IReadOnlyXElement element)
    {
        // Breaks are told apart only by their type attribute. Those without one share the "none"
        // key.
        return element.Attribute(XNames.W.type)?.Value ?? "none";
    }
}
