/*
 * Encodes each w:endnoteReference element as one atom with a character reserved for this codec.
 * Decoding checks that the atoms belong to that element type and then turns each one into an
 * endnote-reference diff element.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Compare.Codecs;

internal class EndnoteReferenceCodec : IXElementCodec
{
    private readonly char endnoteChar;

    public EndnoteReferenceCodec(SpecialCharacterManager characterManager)
    {
        endnoteChar = characterManager.GetNextSpecialCharacter<EndnoteReferenceCodec>();
    }

    public IEnumerable<Atom> Encode(XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors, IReadOnlyDocxPart part)
    {
        Assert.That(element.Name == W.endnoteReference, "element.Name == W.endnoteReference");
        ancestors.Push(element);
        yield return Atom.From(endnoteChar, element, ancestors);
        ancestors.Pop();
    }

    public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
    {
        // The atoms are read twice, once by the check and once by the projection, so a lazy
        // sequence is turned into an array once and not enumerated twice.
        IReadOnlyList<IDifferenceAtom> differenceAtoms = dAtoms as IReadOnlyList<IDifferenceAtom> ?? dAtoms.ToArray();
        // The depth argument picks which level of each atom's ancestor path must be the endnote
        // reference.
        Assert.That(differenceAtoms.All((IDifferenceAtom atom) => atom.GetAncestorType(depth) == W.endnoteReference), "differenceAtoms.All(atom => atom.GetAncestorType(depth) == W.endnoteReference)");
        return differenceAtoms.Select((IDifferenceAtom atom) => DiffEndnoteReference.From(atom, depth));
    }
}
