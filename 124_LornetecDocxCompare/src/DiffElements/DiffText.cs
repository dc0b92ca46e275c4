/*
 * Represents a run of text that changed as one unit. Adjacent difference atoms sharing a change
 * type are joined into a single string and written back as w:t, or as w:delText when deleted.
 */
using System.Linq;

using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

using System.Collections.Generic;

using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.DiffElements;

internal class DiffText : DiffElement
{
    private readonly string _text;

    private DiffText(IEnumerable<IDiffElement>? children, IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, string text, ChangeType changeType)
        : base(children, leftParent, rightParent, changeType, null)
    {
        _text = text;
    }

    public static DiffText From(IReadOnlyCollection<IDifferenceAtom> differenceAtoms, int depth)
    {
        // First() throws on an empty collection, so at least one atom is required; the first
        // atom's type must then hold for all of them.
        ChangeType changeType = differenceAtoms.First().ChangeType;
        Assert.That(differenceAtoms.All(a => a.ChangeType == changeType), "differenceAtoms.All(a => a.ChangeType == changeType)");
        IReadOnlyXElement? leftParent = DiffElement.FindLeftParent(differenceAtoms, depth);
        IReadOnlyXElement? rightParent = DiffElement.FindRightParent(differenceAtoms, depth);
        // Example: atoms "Hel" and "lo" give "Hello"; if they were deleted, this becomes
        // <w:delText>Hello</w:delText>.
        string text = differenceAtoms.Select(atom => atom.Value).StringConcat();
        return new DiffText(null, leftParent, rightParent, text, changeType);
    }

    protected override XElement ToXElement(ComparisonState state)
    {
        // Insert and Match both use w:t; the whitespace-preservation attribute is derived from the
        // text by PreserveWhitespaceAttr.
        return new XElement(ChangeType == ChangeType.Delete ? W.delText : W.t,
            XNames.XML.PreserveWhitespaceAttr(_text), _text);
    }

    public override string ToString()
    {
        return "Text<" + _text + ">";
    }

    public override string ToSimpleString()
    {
        return _text;
    }
}
