/*
 * Turns a diffed w:pict element into revision output, choosing the path from the change type. A
 * match is compared through DrawingUtils on the right pict. An insert is marked through
 * DrawingUtils. A delete either marks the textbox content as deleted or clones the left pict into
 * the revision part. Only ToXElements works; each branch yields exactly one element.
 */
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Model;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Schema.XNames;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements;

internal class DiffPict : DiffElement
{
    //////////////////////// Constructors

    private DiffPict(
        IEnumerable<IDiffElement>? children,
        IReadOnlyXElement? leftParent,
        IReadOnlyXElement? rightParent,
        ChangeType changeType)
        : base(children, leftParent, rightParent, changeType, null)
    { }

    ////////////////////////  Public Methods 

    public static DiffPict From(IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, ChangeType changeType)
        => new(null, leftParent, rightParent, changeType);

    /// <summary>
    /// The single-element form always throws, so callers have to go through ToXElements.
    /// </summary>
    protected override XElement ToXElement(ComparisonState state)
        => throw new NotSupportedException();

    public override IEnumerable<XElement> ToXElements(ComparisonState state)
    {
        // Any change type other than Match, Insert or Delete throws InvalidCaseException.
        return ChangeType switch
        {
            ChangeType.Match => ComparePict(RightParent.AssertNotNull(), state),
            ChangeType.Insert => InsertPict(RightParent.AssertNotNull(), state),
            ChangeType.Delete => DeletePict(LeftParent.AssertNotNull(), state),
            _ => throw new InvalidCaseException(ChangeType),
        };
    }

    ////////////////////////  Private Methods 

    private static IEnumerable<XElement> DeletePict(IReadOnlyXElement pict, ComparisonState state)
    {
        // DeletePict is an iterator, so this assertion runs only when the returned sequence is
        // enumerated, not when DeletePict is called.
        Assert.That(pict.Name == W.pict, "expected a pict element");

        // We need to mark textbox contents as deleted, so use the general method rather than just deleting the pict.
        if (pict.Descendants(W.txbxContent).Any())
        {
            yield return DrawingUtils.DeleteTextboxContent(state, pict);
        }
        else
        {
            // A pict without textbox content is cloned with the left part as the source and the
            // revision part as the target of its relationships, with failSilently set to true.
            yield return DocxUtils.CloneElementAndUpdateRelationships(pict, state.PartContext.LeftPart.AssertNotNull(), state.PartContext.RevisionPart, failSilently: true);
        }
    }

    private static IEnumerable<XElement> InsertPict(IReadOnlyXElement pict, ComparisonState state)
    {
        Assert.That(pict.Name == W.pict, "expected a pict element");

        // An inserted pict always goes through the textbox insertion helper, whether or not it
        // contains a w:txbxContent.
        yield return DrawingUtils.InsertTextboxContent(state, pict);
    }

    private static IEnumerable<XElement> ComparePict(IReadOnlyXElement rightPict, ComparisonState state)
    {
        // Only the right pict is passed, and the helper works from the state.
        yield return DrawingUtils.CompareTextboxContent(state, rightPict);
    }
}
