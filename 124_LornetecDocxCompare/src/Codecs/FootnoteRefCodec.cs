/*
 * Encodes each w:footnoteRef element as a single atom marked by a character reserved for this
 * codec, and decodes each difference atom into its own footnote-ref diff element.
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

internal class FootnoteRefCodec : IXElementCodec
{
    private readonly char footnoteChar;

    public FootnoteRefCodec(SpecialCharacterManager characterManager)
    {
        // The character is taken once here, so every atom this instance produces uses the same
        // marker.
        footnoteChar = characterManager.GetNextSpecialCharacter<FootnoteRefCodec>();
    }

    public IEnumerable<Atom> Encode(XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors, IReadOnlyDocxPart part)
    {
        Assert.That(element.Name == W.footnoteRef, "element.Name == W.footnoteRef");
        ancestors.Push(element);
        yield return Atom.From(footnoteChar, element, ancestors);
        ancestors.Pop();
    }

    public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth)
    {
        // Gives one diff element per atom, in the same order as the atoms.
        return dAtoms.Select(DiffFootnoteRef.From);
    }
}
