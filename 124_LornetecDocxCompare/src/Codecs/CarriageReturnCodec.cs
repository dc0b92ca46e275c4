#nullable disable

using Lornetec.Docx.Compare.Utils;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs;

/// <summary>
///     Handles carriage returns.
/// </summary>
internal class CarriageReturnCodec : BasicTagCodec
{
    private readonly char _specialCharacter;

    public CarriageReturnCodec(SpecialCharacterManager characterManager, XName name) : base(characterManager, name)
    {
    }

    /// <summary>
    /// Every carriage return encodes to the same character, whatever its attributes.
    /// </summary>
    protected override char EncodeTag(IReadOnlyXElement element)
    {
        // NOTE: Technically we should be using the _characterManager to produce a new special character
        // each time this is called with a new element value, but in practice there are very,
        // few distinct elements, and it is not worth the extra code complexity.
        return _specialCharacter;
    }
}
