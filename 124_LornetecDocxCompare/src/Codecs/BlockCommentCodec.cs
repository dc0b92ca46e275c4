/*
 * Adds no behaviour to the comment base codec; the constructor's name argument picks the tag.
 */
using Lornetec.Docx.Compare.Utils;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs;

internal sealed class BlockCommentCodec : BaseCommentCodec
{
    public BlockCommentCodec(SpecialCharacterManager characterManager, XName name) :
        base(characterManager, name)
    {}
}
