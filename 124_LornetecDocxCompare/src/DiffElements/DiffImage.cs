/*
 * Emits a single image difference as output XML. From takes the element on each side of an atom
 * and the atom's change type. ToXElement copies one side's element into the revision part with
 * DocxUtils.CloneElementAndUpdateRelationships, using the right side's element and part or the
 * left side's element and part.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements;

internal class DiffImage : DiffElement
{
    private DiffImage(IEnumerable<IDiffElement>? children,
                      IReadOnlyXElement? leftParent,
                      IReadOnlyXElement? rightParent,
                      ChangeType changeType)
        : base(children, leftParent, rightParent, changeType)
    {
    }

    public static DiffImage From(IDifferenceAtom atom)
    {
        return new DiffImage(null, atom.LeftAtom?.Element, atom.RightAtom?.Element, atom.ChangeType);
    }

    protected override XElement ToXElement(ComparisonState state)
    {
        switch (ChangeType)
        {
            // A match takes only the right-hand copy, so an image found on both sides appears once
            // in the output.
            case ChangeType.Match:
            case ChangeType.Insert:
                return DocxUtils.CloneElementAndUpdateRelationships(RightParent.AssertNotNull(), state.PartContext.RightPart.AssertNotNull(),
                                                            state.PartContext.RevisionPart, true);
            // A delete is the only case that reads the left element and the left part. A missing
            // side or part fails at AssertNotNull.
            case ChangeType.Delete:
                return DocxUtils.CloneElementAndUpdateRelationships(LeftParent.AssertNotNull(), state.PartContext.LeftPart.AssertNotNull(),
                                                            state.PartContext.RevisionPart, true);
            default:
                throw new Utilities.NetStandard.ExceptionHandling.InvalidCaseException(ChangeType);
        }
    }
}
