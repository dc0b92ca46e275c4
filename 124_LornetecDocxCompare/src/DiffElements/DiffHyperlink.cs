using Lornetec.Collections;
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Hyperlinks;
using Lornetec.Docx.Model;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using System;
using System.Collections.Generic;

namespace Lornetec.Docx.Compare.DiffElements;

/// <summary>
/// Renders one hyperlink pair as output elements; matched links are compared in place, while
/// inserted or deleted links become a field code wrapped in revision marks.
/// </summary>
internal class DiffHyperlink : DiffElement
{
    private DiffHyperlink(IEnumerable<IDiffElement> children, IReadOnlyXElement? leftParent,
                          IReadOnlyXElement? rightParent, ChangeType changeType)
        : base(children, leftParent, rightParent, changeType)
    {
    }

    /// <summary>
    /// Children are never passed here, so a hyperlink element always starts with none and its
    /// content comes from its parent elements.
    /// </summary>
    public static DiffHyperlink From(IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent,
                                     ChangeType changeType) => new(null, leftParent, rightParent, changeType);

    /// <summary>
    /// Invoked by the base class <see cref="ToXElements"/> to compare XElements into a single
    /// Hyperlink element.
    /// <para>
    /// For Hyperlink comparison, a special implementation is present in that there are special
    /// HyperlinkDiffElements in charge of Hyperlink comparison that override
    /// <see cref="ToXElements"/>. Therefore, the base implementation will never invoke
    /// <see cref="ToXElement"/>.
    /// </para>
    /// </summary>
    protected override XElement ToXElement(ComparisonState state) => throw new NotImplementedException();

    /// <summary>
    /// Overrides the plural form because an inserted or deleted hyperlink expands into several
    /// sibling elements: an opening revision, the content runs and a closing revision.
    /// </summary>
    public override IEnumerable<XElement> ToXElements(ComparisonState state)
    {
        // Each branch asserts only the side it reads, so a Match needs both parents, an Insert
        // only the right and a Delete only the left; any other change type throws.
        return ChangeType switch
        {
            ChangeType.Match => CompareHyperlink(LeftParent.AssertNotNull(), RightParent.AssertNotNull(), state),
            ChangeType.Insert => InsertHyperlink(RightParent.AssertNotNull(), state),
            ChangeType.Delete => DeleteHyperlink(LeftParent.AssertNotNull(), state),
            _ => throw new Utilities.NetStandard.ExceptionHandling.InvalidCaseException(ChangeType)
        };
    }

    private static IEnumerable<XElement> DeleteHyperlink(IReadOnlyXElement hyperlink, ComparisonState state)
    {
        Assert.That(hyperlink.Name == XNames.W.hyperlink, "expected a hyperlink");

        IReadOnlyDocxPart leftPart = state.PartContext.LeftPart.AssertNotNull();
        DocxPart revisionPart = state.PartContext.RevisionPart;

        // The begin, instruction and separate runs go in one w:del so the whole field header is
        // removed together when the deletion is accepted.
        XElement beginPart = new(XNames.W.r, new XElement(XNames.W.fldChar, new XAttribute(XNames.W.fldCharType, FldCharType.Begin)));

        // The instruction text is read against the left part because a deleted link's relationship
        // target lives in the old document.
        string hyperlinkInstructionText = HyperlinkUtils.GetHyperlinkInstructionText(hyperlink, leftPart);
        // Deleted field instructions must use w:delInstrText rather than w:instrText inside a
        // w:del.
        XElement instructionTextPart = new(XNames.W.r, new XElement(XNames.W.delInstrText, hyperlinkInstructionText));

        XElement separatePart = new(XNames.W.r, new XElement(XNames.W.fldChar, new XAttribute(XNames.W.fldCharType, FldCharType.Separate)));

        yield return new XElement(XNames.W.del, state.ConfigHelper.GetRevisionAttributes(), beginPart, instructionTextPart, separatePart);

        // Children are emitted between the separate and end markers so they form the field's
        // displayed result.
        IEnumerable<XElement>? hyperlinkChildren = XElementDeleter.DeleteChildren(hyperlink, leftPart, revisionPart, state);
        foreach (XElement currentChild in hyperlinkChildren)
        {
            yield return currentChild;
        }

        // The end marker gets its own w:del after the children; without it the field would stay
        // open and swallow the following content.
        XElement endPart = new(XNames.W.r, new XElement(XNames.W.fldChar, new XAttribute(XNames.W.fldCharType, FldCharType.End)));
        yield return new XElement(XNames.W.del, state.ConfigHelper.GetRevisionAttributes(), endPart);
    }

    private static IEnumerable<XElement> InsertHyperlink(IReadOnlyXElement hyperlink, ComparisonState state)
    {
        Assert.That(hyperlink.Name == XNames.W.hyperlink, "expected a hyperlink");

        IReadOnlyDocxPart rightPart = state.PartContext.RightPart.AssertNotNull();
        DocxPart revisionPart = state.PartContext.RevisionPart;

        // Mirrors DeleteHyperlink with w:ins and plain w:instrText, reading the right part where
        // the inserted link's target lives.
        XElement beginPart = new(XNames.W.r, new XElement(XNames.W.fldChar, new XAttribute(XNames.W.fldCharType, FldCharType.Begin)));

        string hyperlinkInstructionText = HyperlinkUtils.GetHyperlinkInstructionText(hyperlink, rightPart);
        XElement instructionTextPart = new(XNames.W.r, new XElement(XNames.W.instrText, hyperlinkInstructionText));

        XElement separatePart = new(XNames.W.r, new XElement(XNames.W.fldChar, new XAttribute(XNames.W.fldCharType, FldCharType.Separate)));

        yield return new XElement(XNames.W.ins, state.ConfigHelper.GetRevisionAttributes(), beginPart, instructionTextPart, separatePart);

        // Children sit between the separate and end markers as the visible result of the inserted
        // field.
        IEnumerable<XElement>? hyperlinkChildren = XElementInserter.InsertChildren(hyperlink, rightPart, revisionPart, state);
        foreach (XElement currentChild in hyperlinkChildren)
        {
            yield return currentChild;
        }

        // The closing field marker needs its own w:ins so that rejecting the insertion removes the
        // whole field.
        XElement endPart = new(XNames.W.r, new XElement(XNames.W.fldChar, new XAttribute(XNames.W.fldCharType, FldCharType.End)));
        yield return new XElement(XNames.W.ins, state.ConfigHelper.GetRevisionAttributes(), endPart);
    }

    private static IEnumerable<XElement> CompareHyperlink(IReadOnlyXElement leftHyperlink,
                                                  IReadOnlyXElement rightHyperlink, ComparisonState state)
    {
        Assert.That(leftHyperlink.Name == XNames.W.hyperlink, "expected a hyperlink");
        Assert.That(rightHyperlink.Name == XNames.W.hyperlink, "expected a hyperlink");

        IReadOnlyDocxPart leftPart = state.PartContext.LeftPart.AssertNotNull();
        IReadOnlyDocxPart rightPart = state.PartContext.RightPart.AssertNotNull();
        DocxPart revisionPart = state.PartContext.RevisionPart;

        // Q: How does hyperlink-ness affect the StyleDifference?
        // A: It doesn't affect the StyleDifference because this hyperlink function only ever
        //    compares directly against other hyperlinks. If, however a current ldiff against
        //    a current rdiff in which one is a hyperlink and the other is not, then the whole
        //    differencing algorithm breaks down. That's not currently handled in this method.
        //    Currently, the change would be considered a fieldChar insert/delete. It would not
        //    be considered a style change.
        string leftKey = HyperlinkUtils.GetHyperlinkMatchKey(leftHyperlink, leftPart);
        string rightKey = HyperlinkUtils.GetHyperlinkMatchKey(rightHyperlink, rightPart);
        // Matched hyperlinks are expected to share a match key; different keys would mean the
        // pairing step joined unrelated links.
        Assert.That(leftKey == rightKey, "these hyperlinks should match on the same key");

        // Matched links are compared element by element rather than rebuilt as a field, so only
        // the differences inside the link get marked.
        yield return XElementComparer.Compare(leftHyperlink, rightHyperlink,
            leftPart, rightPart, revisionPart, state);
    }
}
