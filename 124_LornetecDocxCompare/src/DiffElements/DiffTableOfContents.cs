/*
 * Turns a table-of-contents difference into output XML. A deleted or inserted TOC is rewritten
 * through the complex-field helpers. A matched pair is first realigned by the bookmark anchor
 * aligner and then compared by XElementComparer. Output is produced only through ToXElements,
 * which checks the configuration first and, when TOC comparison is off, copies the right-hand TOC
 * content unchanged. The anchor remap computed for a match is stored in the comparison state, so
 * it stays available after this element is written.
 */
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Xml;

using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Compare.DiffElements;

internal sealed class DiffTableOfContents : DiffElement
{
    private DiffTableOfContents(
        IEnumerable<IDiffElement>? children,
        IReadOnlyXElement? leftParent,
        IReadOnlyXElement? rightParent,
        ChangeType changeType)
        : base(children, leftParent, rightParent, changeType, null)
    { }

    // ReSharper disable once UnusedMember.Global
    public static DiffTableOfContents From(IDifferenceAtom differenceAtom)
        => new(null, differenceAtom.LeftAtom?.Element, differenceAtom.RightAtom?.Element, differenceAtom.ChangeType);

    /// <summary>
    /// Not supported, use <see cref="ToXElements" /> instead: the change type decides whether one
    /// element or none is written.
    /// </summary>
    protected override XElement ToXElement(ComparisonState state)
    {
        throw new System.NotSupportedException();
    }

    public override IEnumerable<XElement> ToXElements(ComparisonState state)
    {
        // With TOC comparison disabled, no revision marks are made: the right TOC's children are
        // cloned into the output, and a TOC missing on the right, such as a deleted one, yields
        // nothing.
        if (!state.Config.CompareTablesOfContents)
            return RightParent is null ? System.Linq.Enumerable.Empty<XElement>() : RightParent.Elements().Select(e => e.Clone());

        // Each case asserts that the side it reads is present; any other change type throws
        // InvalidCaseException.
        return ChangeType switch
        {
            ChangeType.Delete => DeleteToc(LeftParent.AssertNotNull(), state),
            ChangeType.Insert => InsertToc(RightParent.AssertNotNull(), state),
            ChangeType.Match => CompareToCs(LeftParent.AssertNotNull(), RightParent.AssertNotNull(), state),
            _ => throw new InvalidCaseException(ChangeType)
        };
    }

    private static IEnumerable<XElement> DeleteToc(IReadOnlyXElement toc, ComparisonState state)
    {
        // The TOC must hold a complex field child; only that field is emitted, passed through
        // DiffComplexField's delete path.
        yield return DiffComplexField.DeleteComplexField(toc.Element(DR.complexField).AssertNotNull(), state);
    }

    private static IEnumerable<XElement> InsertToc(IReadOnlyXElement toc, ComparisonState state)
    {
        yield return DiffComplexField.InsertComplexField(toc.Element(DR.complexField).AssertNotNull(), state);
    }

    private static IEnumerable<XElement> CompareToCs(IReadOnlyXElement leftToc, IReadOnlyXElement rightToc, ComparisonState state)
    {
        Assert.That(leftToc.Name == DR.tableOfContents, "leftToc.Name == DR.tableOfContents");
        Assert.That(rightToc.Name == DR.tableOfContents, "rightToc.Name == DR.tableOfContents");

        // Anchors are remapped before comparing, and the remap's SDT content, not the raw TOC
        // elements, is what the comparer receives.
        var remap = Utils.BookmarkAnchorAligner.RemapAnchorsInTableOfContents(leftToc, rightToc);
        var diff = XElementComparer.Compare(
            remap.LeftSdtContent,
            remap.RightSdtContent,
            state.PartContext.LeftPart.AssertNotNull(),
            state.PartContext.RightPart.AssertNotNull(),
            state.PartContext.RevisionPart,
            state);

        // The remap is stored only after Compare returns, so a compare that throws leaves no remap
        // in the state.
        state.AnchorRemaps.Add(remap);

        // The comparer's result root is dropped; only its children are returned.
        return diff.Elements();
    }
}
