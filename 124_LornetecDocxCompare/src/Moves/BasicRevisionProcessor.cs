/*
 * Turns one tracked-revision element into the elements that take its place once the revision is
 * accepted or rejected. Accepting a w:del or rejecting a w:ins keeps only the zero-weight
 * descendants. Accepting a w:ins or rejecting a w:del returns the children of a clone that has
 * been edited first. Any other element is returned as a single clone, after asserting that it
 * holds none of the range or move markup. Edits are made only on clones, never through the
 * read-only input.
 */
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Moves;

/// <summary>
/// Accepts/rejects a revision straight from its wordprocessingml markup, for revisions stored as a
/// tracked insert or deletion (<c>w:ins</c>/<c>w:del</c>).
/// </summary>
internal static class BasicRevisionProcessor
{
    /// <summary>
    /// Move and custom-XML range markup that the last branch of both methods asserts is absent
    /// before returning a plain clone.
    /// </summary>
    private static readonly HashSet<XName> ExcludedMarkup =
    [
        XNames.W.customXmlDelRangeStart,
        XNames.W.customXmlDelRangeEnd,
        XNames.W.customXmlInsRangeStart,
        XNames.W.customXmlInsRangeEnd,
        XNames.W.moveFromRangeStart,
        XNames.W.moveFromRangeEnd,
        XNames.W.moveToRangeStart,
        XNames.W.moveToRangeEnd,
        XNames.W.moveFrom,
        XNames.W.moveTo
    ];

    public static IEnumerable<XElement> AcceptRevision(IReadOnlyXElement element)
    {
        // Accepting a deletion drops its content, so only zero-weight descendants are kept, not
        // the deleted text.
        if (element.Name == XNames.W.del)
        {
            return element.Descendants()
                .Where(d => d.Name.IsAnyOf(MarkupClass.ZeroWeightElements))
                .Cast<XElement>();
        }

        if (element.Name == XNames.W.ins)
        {
            // The clone is needed because RemoveStyleRevisions edits the tree. Returning its
            // children drops the w:ins wrapper and keeps what it held.
            XElement insClone = element.Clone();
            RemoveStyleRevisions(insClone);

            return insClone.Elements();
        }

        // Elements that are neither w:ins nor w:del are expected to carry no move or custom-XML
        // range markers, so an unchanged copy stands in for them.
        Assert.That(!element.Descendants().Any(d => d.Name.IsAnyOf(ExcludedMarkup)),
            "!element.Descendants().Any(d => d.Name.IsAnyOf(ExcludedMarkup))");

        return [(element.Clone())];
    }

    public static IEnumerable<XElement> RejectRevision(IReadOnlyXElement element)
    {
        // Rejecting an insertion drops its content the same way accepting a deletion does, keeping
        // only zero-weight descendants.
        if (element.Name == XNames.W.ins)
        {
            return element.Descendants()
                .Where(d => d.Name.IsAnyOf(MarkupClass.ZeroWeightElements))
                .Cast<XElement>();
        }

        if (element.Name == XNames.W.del)
        {
            // We need to make a clone, as we will be mutating the element
            XElement delClone = element.Clone();
            // Deleted text is stored as w:delText, so it is turned back into w:t before the
            // unwrapped children are returned.
            ReplaceWRsWithDelText(delClone);
            RejectStyleChanges(delClone);

            return delClone.Elements();
        }

        Assert.That(!element.Descendants().Any(d => d.Name.IsAnyOf(ExcludedMarkup)),
            "!element.Descendants().Any(d => d.Name.IsAnyOf(ExcludedMarkup))");

        return [(element.Clone())];
    }

    /// <summary>
    /// On accept, the current properties stay, so every property-change record below the element is
    /// removed.
    /// </summary>
    private static void RemoveStyleRevisions(XElement element) 
        => element.Descendants(MarkupClass.StyleRevisionsElements).Remove();
    
    /// <summary>
    /// Each change record must hold exactly one properties element with the same name as the
    /// record's parent. That element is moved in front of the parent and the parent is removed,
    /// which restores the earlier properties. For example, in rPr &gt; rPrChange &gt; rPr the inner
    /// rPr replaces the outer one. ToArray takes a snapshot because the loop edits the tree.
    /// </summary>
    private static void RejectStyleChanges(XElement element)
    {
        foreach (XElement prChange in element.Descendants(MarkupClass.StyleRevisionsElements).ToArray())
        {
            Assert.That(prChange.Elements().Count() == 1, "prChange.Elements().Count() == 1");
            XElement pr = prChange.Elements().Single();
            XElement prChangeParent = prChange.Parent.AssertNotNull();
            Assert.That(pr.Name == prChangeParent.Name, "pr.Name == prChangeParent.Name");

            prChangeParent.AddBeforeSelf(pr);
            prChangeParent.Remove();
        }
    }

    private static void ReplaceWRsWithDelText(XElement element)
    {
        // Each w:delText becomes a w:t that keeps its xml:space attribute and text and also gets
        // the value from GenerateUuid. The ToArray snapshot allows removal while looping.
        foreach (XElement delText in element.Descendants(XNames.W.delText).ToArray())
        {
            delText.AddBeforeSelf(
                new XElement(XNames.W.t,
                    Preprocessing.UuidUtils.GenerateUuid(),
                    delText.Attribute(XNames.XML.space),
                    delText.Value));
            delText.Remove();
        }
    }
}
