/*
 * Produces revision output for one element whose content is handled by the general element
 * helpers, returning a single XElement chosen by the change type. A deletion and an insertion both
 * keep a copy of the element without its children. The children are then filled by
 * XElementDeleter, reading from the left part, or by XElementInserter, reading from the right
 * part. Either way the revision part is the target. A match hands both elements and both parts to
 * XElementComparer.
 */
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.State;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements;

internal class DiffReadingDir : DiffElement
{
    //////////////////////// Constructors

    private DiffReadingDir(
        IEnumerable<IDiffElement>? children,
        IReadOnlyXElement? leftParent,
        IReadOnlyXElement? rightParent,
        ChangeType changeType)
        : base(children, leftParent, rightParent, changeType, null)
    { }

    ////////////////////////  Public Methods 

    public static DiffReadingDir From(IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, ChangeType changeType)
        => new(null, leftParent, rightParent, changeType);

    protected override XElement ToXElement(ComparisonState state)
    {
        // Match asserts that both parents exist, while Delete needs only the left and Insert only
        // the right. Any other change type throws InvalidCaseException.
        return ChangeType switch
        {
            ChangeType.Delete => DeleteReadingDir(LeftParent.AssertNotNull(), state),
            ChangeType.Insert => InsertReadingDir(RightParent.AssertNotNull(), state),
            ChangeType.Match => CompareReadingDir(LeftParent.AssertNotNull(), RightParent.AssertNotNull(), state),
            _ => throw new InvalidCaseException(ChangeType),
        };
    }

    ////////////////////////  Private Methods 

    private static XElement DeleteReadingDir(IReadOnlyXElement readingDir, ComparisonState state)
    {
        // Only the element itself is copied here, because its children are rebuilt below as
        // deleted content.
        XElement result = readingDir.CloneWithoutChildren();

        // Deleted content exists only in the left document, so the left part must be set in the
        // part context.
        IEnumerable<XElement> contentEdited = XElementDeleter.DeleteChildren(
            readingDir,
            state.PartContext.LeftPart.AssertNotNull(),
            state.PartContext.RevisionPart,
            state);

        // The whole returned sequence is added as children of the copied element.
        result.Add(contentEdited);

        return result;
    }

    private static XElement InsertReadingDir(IReadOnlyXElement readingDir, ComparisonState state)
    {
        // This mirrors DeleteReadingDir, but the children come from the right document.
        XElement result = readingDir.CloneWithoutChildren();

        // Inserted content exists only in the right document, so the right part is the source here
        // and must not be null.
        IEnumerable<XElement> contentEdited = XElementInserter.InsertChildren(
            readingDir,
            state.PartContext.RightPart.AssertNotNull(),
            state.PartContext.RevisionPart,
            state);

        result.Add(contentEdited);

        return result;
    }

    private static XElement CompareReadingDir(IReadOnlyXElement leftParent, IReadOnlyXElement rightParent, ComparisonState state)
    {
        // Comparing needs both the left and right parts as well as the revision part, and the
        // element that XElementComparer returns is passed back unchanged.
        return XElementComparer.Compare(
            leftParent,
            rightParent,
            state.PartContext.LeftPart.AssertNotNull(),
            state.PartContext.RightPart.AssertNotNull(),
            state.PartContext.RevisionPart,
            state);
    }
}
