/*
 * Turns each w:endnoteRef element into one atom that carries a character reserved for this codec,
 * and turns each difference atom back into a basic tag diff element.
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

internal class EndnoteRefCodec : IXElementCodec
{
    private readonly char endnoteChar;

    public EndnoteRefCodec(SpecialCharacterManager characterManager)
    {
        endnoteChar = characterManager.GetNextSpecialCharacter<EndnoteRefCodec>();
    }

    public IEnumerable<Atom> Encode(XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors, IReadOnlyDocxPart part)
    {
        Assert.That(element.Name == W.endnoteRef, "element.Name == W.endnoteRef");
        // The element is pushed so that the atom's ancestor path includes it. Because this method
        // is an iterator, the pop runs only once the caller enumerates past the yield.
        ancestors.Push(element);
        yield return Atom.From(endnoteChar, element, ancestors);
        ancestors.Pop();
    }

    public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
    {
        // Each atom gives exactly one diff element, and a missing side is passed on as null.
        return (from atom in dAtoms
                select DiffBasicTag.From(atom.LeftAtom?.Element, atom.RightAtom?.Element, atom.ChangeType, W.endnoteRef));
    }
}
