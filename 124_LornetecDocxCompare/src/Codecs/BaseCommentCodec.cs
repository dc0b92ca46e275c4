/*
 * Diffs comment tags through the shared tag-codec base, using each tag's w:id value as its hash.
 * Decoding first checks that every difference atom has this codec's element name as its ancestor
 * type at the given depth. It then turns each atom into a comment reference. The block and run
 * comment codecs only supply the name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs;

internal abstract class BaseCommentCodec : BasicTagCodec
{
    private readonly XName _name;

    protected BaseCommentCodec(SpecialCharacterManager characterManager, XName name) :
        base(characterManager, name)
    {
        _name = name;
    }

    protected override string GetTagHash(IReadOnlyXElement element)
    {
        // AssertNotNull makes a tag without w:id fail here rather than produce a null hash.
        return element.Attribute(XNames.W.id)
                      .AssertNotNull()
                      .Value;
    }

    public override IEnumerable<IDiffElement> Decode(
        XElementCodecCore codecCore,
        IEnumerable<IDifferenceAtom> dAtoms,
        int depth)
    {
        // Materialising once lets the assertion and the Select enumerate the same atoms without
        // running a lazy source twice.
        var differenceAtoms = dAtoms as IReadOnlyList<IDifferenceAtom> ?? dAtoms.ToArray();
        Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(differenceAtoms.All(atom => _name == atom.GetAncestorType(depth)));
        return differenceAtoms.Select(DiffCommentReference.From);
    }
}
