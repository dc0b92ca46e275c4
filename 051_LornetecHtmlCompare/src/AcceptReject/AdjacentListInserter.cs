/*
 * Turns a paragraph that is not inside a list into a list item at the nesting depth given by the
 * marker's Level. If a list sits just before the paragraph, the paragraph is appended to it, and a
 * list just after is then folded into that same list. Otherwise the paragraph is prepended to a
 * following list. With neither neighbour, a new list of the marker's kind wraps the paragraph in
 * place. Missing nesting levels are created with the marker's list type, and the paragraph copies
 * style and class names from its nearest paragraph in the target list.
 */
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Html.Compare.AcceptReject;

internal static class AdjacentListInserter
{
    public static void MergeIntoAdjacentList(HtmlParagraph paragraph, ListMarker listMarker)
    {
        // Precondition: the paragraph must not already be a list item.
        Assert.That(paragraph.Parent is not IListContainer, "paragraph.Parent is not IListContainer");

        HtmlElement? prev = paragraph.GetPreviousSibling();
        HtmlElement? next = paragraph.GetNextSibling();

        if (prev is IListContainer prevList)
        {
            // Always merge into preceding
            MergeIntoPreceding(paragraph, listMarker, prevList);

            // Moving the paragraph into the preceding list leaves that list and the following one
            // as direct neighbours, so they are joined into one.
            if (next is IListContainer nextList)
            {
                // Merge following into preceding
                MergeTwoLists(prevList, nextList);
            }
        }
        else if (next is IListContainer nextList)
        {
            // Merge into following
            MergeIntoFollowing(paragraph, listMarker, nextList);
        }
        else
        {
            // Create new list
            switch (listMarker)
            {
                case OrderedListMarker:
                {
                    var list = new HtmlOrderedList();
                    // The new list first takes the paragraph's place in its parent, and then the
                    // paragraph is moved inside it. Marker types other than these two leave the
                    // paragraph untouched.
                    paragraph.ReplaceWith(list);
                    list.Add(paragraph);

                    break;
                }

                case UnorderedListMarker:
                {
                    var list = new HtmlUnorderedList();
                    paragraph.ReplaceWith(list);
                    list.Add(paragraph);

                    break;
                }
            }
        }
    }

    private static void MergeIntoPreceding(HtmlParagraph paragraph, ListMarker listMarker, IListContainer list)
    {
        int level = listMarker.Level;

        // Descends through trailing nested lists. For example, with Level 3 and a last child that
        // is a list ending in a paragraph, this loop descends once (3 to 2), and the next loop
        // creates one new list (2 to 1).
        while (level > 1)
        {
            if (list.Elements().LastOrDefault() is not IListContainer child)
            {
                break;
            }

            list = child;
            --level;
        }

        while (level > 1)
        {
            IListContainer newList = listMarker switch
            {
                UnorderedListMarker => new HtmlUnorderedList(),
                OrderedListMarker => new HtmlOrderedList(),
                _ => throw new InvalidCaseException(listMarker)
            };

            list.Add((HtmlElement)newList);
            list = newList;
            --level;
        }

        HtmlParagraph? precedingParagraph = list.Elements<HtmlParagraph>().LastOrDefault();

        // Keeps its own style when the target list has no paragraph. Class names are replaced by
        // those of that paragraph.
        paragraph.Attributes.Style = precedingParagraph?.Style ?? paragraph.Style;
        paragraph.Attributes.ReplaceClassNames(precedingParagraph?.Attributes.ClassNames ?? "");

        paragraph.Remove();
        list.Add(paragraph);
    }

    /// <summary>
    /// Mirrors MergeIntoPreceding, but works on first elements and inserts at the front.
    /// </summary>
    private static void MergeIntoFollowing(HtmlParagraph paragraph, ListMarker listMarker, IListContainer list)
    {
        int level = listMarker.Level;

        while (level > 1)
        {
            if (list.Elements().FirstOrDefault() is not IListContainer child)
            {
                break;
            }

            list = child;
            --level;
        }

        while (level > 1)
        {
            IListContainer newList = listMarker switch
            {
                UnorderedListMarker => new HtmlUnorderedList(),
                OrderedListMarker => new HtmlOrderedList(),
                _ => throw new InvalidCaseException(listMarker)
            };

            // AddFirst keeps the created level ahead of the list's existing items.
            list.AddFirst((HtmlElement)newList);
            list = newList;
            --level;
        }

        HtmlParagraph? followingParagraph = list.Elements<HtmlParagraph>().FirstOrDefault();

        paragraph.Attributes.Style = followingParagraph?.Style ?? paragraph.Style;
        paragraph.Attributes.ReplaceClassNames(followingParagraph?.Attributes.ClassNames ?? "");

        paragraph.Remove();
        list.AddFirst(paragraph);
    }

    /// <summary>
    /// Joins the second list into the first: the attributes are merged, all children move across,
    /// and the second list is removed. Matching nested lists at the seam are then joined
    /// recursively.
    /// </summary>
    private static void MergeTwoLists(IListContainer first, IListContainer second)
    {
        ((HtmlContainer)first).Attributes = second.Attributes.Merge(first.Attributes);

        // These are read before the transfer, because afterwards the first list's last child would
        // be the second list's last child.
        HtmlElement? firstChild = first.Elements().LastOrDefault();
        HtmlElement? secondChild = second.Elements().FirstOrDefault();

        // The children are copied to a list first, so they are not enumerated while being moved.
        List<HtmlElement> nodesToTransfer = second.Elements().ToList();
        nodesToTransfer.Remove();
        first.Add(nodesToTransfer);

        second.Remove();

        if (firstChild is IListContainer firstChildList && secondChild is IListContainer secondChildList)
        {
            MergeTwoLists(firstChildList, secondChildList);
        }
    }
}
