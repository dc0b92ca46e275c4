/*
 * Encodes a composite table element as one atom. Its character comes from the pre-aligned element
 * lookup, or else from a fallback character reserved once per codec instance. Decoding turns each
 * difference atom into a composite-table diff element built from its left element, right element
 * and change type.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs;

internal class CompositeTableCodec : IXElementCodec
{
    private readonly PreAlignedElements _preAlignedElements;

    private readonly char _specialCharForeign;

    public CompositeTableCodec(SpecialCharacterManager characterManager,
        PreAlignedElements preAlignedElements)
    {
        // Reserved at construction, so every table without a pre-aligned character shares it.
        _specialCharForeign = characterManager.GetNextSpecialCharacter<CompositeTableCodec>();
        _preAlignedElements = preAlignedElements;
    }

    public IEnumerable<Atom> Encode(
        XElementCodecCore codecCore,
        IReadOnlyXElement element,
        Stack<IReadOnlyXElement> ancestors,
        IReadOnlyDocxPart part)
    {
        ancestors.Push(element);
        var specialChar = _preAlignedElements.GetEncodingCharOrDefault(
            element,
            _specialCharForeign
        );
        yield return Atom.From(specialChar, element, ancestors);
        ancestors.Pop();
    }

    public IEnumerable<IDiffElement> Decode(
        XElementCodecCore codecCore,
        IEnumerable<IDifferenceAtom> dAtoms,
        int depth)
    {
        return dAtoms.Select(atom => DiffCompositeTable.From(atom.LeftAtom?.Element, atom.RightAtom?.Element, atom.ChangeType));
    }
}
