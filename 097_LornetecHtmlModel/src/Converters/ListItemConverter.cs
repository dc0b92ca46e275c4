/*
 * Converts a list item into a paragraph tagged li that carries a ListId. The interface entry point
 * picks the ListId, and the public overload chooses by the shape of the children: only inline
 * content, a single block, or several blocks, throwing for anything else. Block content is
 * flattened into the one paragraph, with line breaks separating the paragraph-level pieces.
 */
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Model.Converters;

internal class ListItemConverter : INodeConverter
{
    private readonly INodeConverter _nodeConverter;

    public ListItemConverter(INodeConverter nodeConverter)
    {
        _nodeConverter = nodeConverter;
    }

    void INodeConverter.Convert(HtmlNode node, HtmlContainer targetParent)
    {
        var lastSibling = targetParent.Elements().LastOrDefault() as HtmlParagraph;
        // Items directly following an li paragraph reuse its ListId, so consecutive items share
        // one list; any other last sibling, or none, mints a new id.
        var currentListId = lastSibling?.TagName == "li" ? lastSibling.ListId : null;

        var listId = currentListId ?? ListId.Mint();
        Convert(node, targetParent, listId);
    }

    public HtmlParagraph Convert(HtmlNode node, HtmlContainer targetParent, ListId listId)
    {
        HtmlParagraph NewItem(Attributes attributes) => new HtmlParagraph(attributes)
        {
            TagNameOverride = "li",
            ListId = listId,
        };

        var children = node.ChildNodes;
        // An item with no children also matches here and becomes an empty item.
        if (children.All(a => a.NodeType == HtmlNodeType.Text || a.Name.IsAnyOf(H.RunContent) || a.Name.IsAnyOf(H.ListContent)))
        {
            var newItem = NewItem(AttributeConverter.GetAttributes(node));
            foreach (var c in children)
                _nodeConverter.Convert(c, newItem);

            targetParent.Add(newItem);
            return newItem;
        }

        if (children.Count == 1 && IsEffectivelyBlockContent(children[0]))
        {
            var block = children[0];
            var merged = AttributeConverter.GetAttributes(node).Merge(AttributeConverter.GetAttributes(block));
            var item = NewItem(merged);
            AddFlattenedBlockContent(block, item);
            targetParent.Add(item);
            return item;
        }

        // Only the li and first block attributes are merged; for <li><p>a</p><p>b</p></li> the
        // item holds a, break, b.
        if (children.All(IsEffectivelyBlockContent))
        {
            // Handle multiple paragraphs in list item by combining with line breaks
            var block = children[0];
            var merged = AttributeConverter.GetAttributes(node).Merge(AttributeConverter.GetAttributes(block));
            var item = NewItem(merged);
            foreach (var paragraph in children)
            {
                AddFlattenedBlockContent(paragraph, item);
                item.Add(HtmlTextElement.CreateBreak());
            }

            // Removes the break added after the last block; children is non-empty here because an
            // empty item matched the first branch.
            item.LastChild.AssertNotNull().Remove();
            targetParent.Add(item);
            return item;
        }

        throw new System.InvalidOperationException("list item has unexpected child");
    }

    private static bool IsEffectivelyParagraphContent(HtmlNode a)
    {
        var isParagraphContainer = a.Name is "p" or "div";
        return isParagraphContainer && a.ChildNodes.All(c => c.NodeType == HtmlNodeType.Text || c.Name.IsAnyOf(H.RunContent) || c.Name.IsAnyOf(H.ListContent));
    }

    /// <summary>
    /// Block content is a p or div that is paragraph content or whose children are all block
    /// content, checked recursively; a childless p or div qualifies.
    /// </summary>
    private static bool IsEffectivelyBlockContent(HtmlNode a)
    {
        var qualifiesAsBlockContainer = IsEffectivelyParagraphContent(a);
        return qualifiesAsBlockContainer || (a.Name is "p" or "div" && a.ChildNodes.All(c => IsEffectivelyBlockContent(c)));
    }

    /// <summary>
    /// Recursively flattens block content through multiple levels for list items.
    /// </summary>
    private void AddFlattenedBlockContent(HtmlNode block, HtmlParagraph paragraph)
    {
        // For <div><p>a</p><p>b</p></div> the p nodes are flattened out and the paragraph receives
        // a, break, b.
        var innerBlocks = FlattenHtmlNodes(block).ToList();

        foreach (var innerBlock in innerBlocks)
        {
            foreach (var child in innerBlock.ChildNodes)
                _nodeConverter.Convert(child, paragraph);

            paragraph.Add(HtmlTextElement.CreateBreak());
        }

        // No inner blocks means no break was added, so nothing is removed.
        if (innerBlocks.Any())
        {
            paragraph.LastChild.AssertNotNull().Remove();
        }
    }

    private static IEnumerable<HtmlNode> FlattenHtmlNodes(HtmlNode node)
    {
        // Paragraph-level nodes are returned whole; anything else is searched depth first through
        // its children in document order.
        if (IsEffectivelyParagraphContent(node))
        {
            yield return node;
            yield break;
        }

        foreach (var inner in node.ChildNodes.SelectMany(FlattenHtmlNodes))
            yield return inner;
    }
}
