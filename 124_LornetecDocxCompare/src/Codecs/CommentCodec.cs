/*
 * Routes comment elements to one of two inner codecs by position: an element encoded with an empty
 * ancestor stack goes to the block codec, and any nested one goes to the run codec. Decoding
 * mirrors this, sending atoms at depth zero to the block codec and deeper ones to the run codec.
 * Both inner codecs are built in the constructor with the same manager and element name.
 */
#nullable disable

using System.Collections.Generic;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs;

internal sealed class CommentCodec : IXElementCodec
{
    private readonly BlockCommentCodec _blockCommentCodec;
    private readonly RunCommentCodec _runCommentCodec;

    public CommentCodec(SpecialCharacterManager characterManager, XName name)
    {
        _runCommentCodec = new RunCommentCodec(characterManager, name);
        _blockCommentCodec = new BlockCommentCodec(characterManager, name);
    }

    public IEnumerable<Atom> Encode(
        XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors,
        IReadOnlyDocxPart part)
    {
        if (ancestors.Count == 0)
        {
            return _blockCommentCodec.Encode(codecCore, element, ancestors, part);
        }

        return _runCommentCodec.Encode(codecCore, element, ancestors, part);
    }

    public IEnumerable<IDiffElement> Decode(
        XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
    {
        if (depth == 0)
        {
            return _blockCommentCodec.Decode(codecCore, dAtoms, depth);
        }

        return _runCommentCodec.Decode(codecCore, dAtoms, depth);
    }
}
