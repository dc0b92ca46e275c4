/*
 * Adds no behaviour to the comment base codec; the constructor's name argument picks the tag.
 */
using Lornetec.Docx.Compare.Utils;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs;

internal sealed class RunCommentCodec : BaseCommentCodec
{
    public RunCommentCodec(SpecialCharacterManager characterManager, XName name) :
        base(characterManager, name)
    {}
}
