/*
 * Reports an inline numbering difference by emitting the compared elements themselves, each tagged
 * with its side and the change type. ToXElements yields a clone of the left element first and then
 * the right, skipping a null side, so one element comes out per side present. ToXElement is not
 * used here and throws.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements;

internal class DiffInlineNumbering : DiffElement
{
    private DiffInlineNumbering(IReadOnlyXElement? leftParent,
                                IReadOnlyXElement? rightParent,
                                ChangeType changeType)
        : base(null, leftParent, rightParent, changeType)
    {
    }

    public static DiffInlineNumbering From(IDifferenceAtom dAtom)
    {
        return new DiffInlineNumbering(dAtom.LeftAtom?.Element, dAtom.RightAtom?.Element, dAtom.ChangeType);
    }

    protected override XElement ToXElement(ComparisonState state)
    {
        throw new NotImplementedException();
    }

    public override IEnumerable<XElement> ToXElements(ComparisonState state)
    {
        if (LeftParent != null)
        {
            yield return WithAttributes(LeftParent, "left");
        }
        if (RightParent != null)
        {
            yield return WithAttributes(RightParent, "right");
        }
    }

    private XElement WithAttributes(IReadOnlyXElement element, string side)
    {
        // The DR attributes are set on the clone, so the source element from the compared document
        // stays unchanged.
        var clone = element.Clone();
        clone.SetAttributeValue(DR.side, side);
        clone.SetAttributeValue(DR.changeType, ChangeType.ToString());
        return clone;
    }
}
