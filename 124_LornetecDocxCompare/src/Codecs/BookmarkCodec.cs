/*
 * Encodes bookmark elements as one fixed special character per codec, choosing a block-level or
 * run-level variant by position. An element with no ancestors on the stack goes to the block
 * variant and anything nested goes to the run variant; decoding makes the same split on depth
 * zero. The two variants share all behaviour and differ only in the type they pass when requesting
 * their character.
 */
#nullable disable

using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs;

internal sealed class BookmarkCodec : IXElementCodec
{
    private readonly BlockBookmarkCodec _blockBookmarkCodec;
    private readonly RunBookmarkCodec _runBookmarkCodec;

    /// <summary>
    /// Both variants are created here, so each BookmarkCodec requests two characters from the
    /// manager up front.
    /// </summary>
    public BookmarkCodec(SpecialCharacterManager characterManager, XName xName)
    {
        _runBookmarkCodec = new RunBookmarkCodec(characterManager, xName);
        _blockBookmarkCodec = new BlockBookmarkCodec(characterManager, xName);
    }

    public IEnumerable<Atom> Encode(
        XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors,
        IReadOnlyDocxPart part)
    {
        if (ancestors.Count == 0)
        {
            return _blockBookmarkCodec.Encode(codecCore, element, ancestors, part);
        }

        return _runBookmarkCodec.Encode(codecCore, element, ancestors, part);
    }

    public IEnumerable<IDiffElement> Decode(
        XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
    {
        if (depth == 0)
        {
            return _blockBookmarkCodec.Decode(codecCore, dAtoms, depth);
        }

        return _runBookmarkCodec.Decode(codecCore, dAtoms, depth);
    }
}

internal abstract class BaseBookmarkCodec : IXElementCodec
{
    private readonly char _specialCharacter;
    private readonly XName _xName;

    protected BaseBookmarkCodec(SpecialCharacterManager characterManager, XName name)
    {
        _xName = name;
        // GetType returns the concrete subclass, so the character is requested for
        // RunBookmarkCodec or BlockBookmarkCodec rather than for the base type.
        _specialCharacter = characterManager.GetNextSpecialCharacter(GetType());
    }

    public IEnumerable<Atom> Encode(
        XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors,
        IReadOnlyDocxPart part)
    {
        Assert.That(element.Name == _xName, "element.Name == _xName");

        // Encode is an iterator: the push and pop run only when the result is enumerated, and the
        // pop waits until the caller asks for the item after the atom.
        ancestors.Push(element);
        var atom = Atom.From(_specialCharacter, element, ancestors);
        yield return atom;
        ancestors.Pop();
    }

    public IEnumerable<IDiffElement> Decode(
        XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
    {
        // Materialised once because the sequence is enumerated twice, first by the assertion and
        // then by Select.
        IReadOnlyList<IDifferenceAtom> differenceAtoms = dAtoms as IReadOnlyList<IDifferenceAtom> ?? dAtoms.ToArray();
        Assert.That(
            differenceAtoms.All(atom => _xName == atom.GetAncestorType(depth)),
            "differenceAtoms.All(atom => _xName == atom.GetAncestorType(depth))");
        return differenceAtoms.Select(DiffBookmark.From);
    }
}

internal sealed class RunBookmarkCodec : BaseBookmarkCodec
{
    public RunBookmarkCodec(SpecialCharacterManager characterManager, XName xName) : base(characterManager, xName)
    {
    }
}

internal sealed class BlockBookmarkCodec : BaseBookmarkCodec
{
    public BlockBookmarkCodec(SpecialCharacterManager characterManager, XName xName) : base(
        characterManager, xName)
    {
    }
}
