/*
 * Rewrites text nodes in place under an element so that whitespace runs become single spaces, and
 * removes whitespace at the edges of blocks, around line breaks and at the ends of inline runs. A
 * pre element is left untouched, along with everything inside it. Strip walks the tree depth
 * first: it collapses a node's own text children, recurses into every child, and only then runs
 * the trimming passes on that node. The trimming helpers share a stop-or-continue result: they
 * descend through inline elements, remove text nodes left empty, and stop at the first real
 * content or non-inline element.
 */
using System.Linq;
using System.Text;
using HtmlAgilityPack;

namespace Lornetec.Html.Model;

/// <summary>
///     Normalises the whitespace of the HTML text nodes under a body, approximating the collapsing a browser
///     applies when displaying the text.
/// </summary>
internal static class HtmlWhitespaceStripper
{
    /// <summary>
    /// Text is collapsed before recursion, and the passes after the loop rely on the children
    /// already being processed. RemoveWhitespaceAroundBlocks runs before the trims, so
    /// whitespace-only nodes beside blocks are gone before inline runs are measured.
    /// </summary>
    public static void Strip(
        HtmlNode node,
        bool collapseWhitespaceAcrossInlineBoundaries)
    {
        if (node.NodeType != HtmlNodeType.Element || IsPreserved(node))
        {
            return;
        }

        NormaliseTextNodes(node);

        // This iterates a snapshot because the recursive call removes child nodes, and removal
        // would disturb enumeration of the live collection.
        foreach (var child in node.ChildNodes.ToArray())
        {
            Strip(child, collapseWhitespaceAcrossInlineBoundaries);
        }

        RemoveWhitespaceAroundBlocks(node);
        TrimInlineRuns(node);
        TrimAroundLineBreaks(node);
        TrimBlockContent(node);

        if (collapseWhitespaceAcrossInlineBoundaries)
        {
            CollapseWhitespaceAcrossInlineBoundaries(node);
        }
    }

    /// <summary>
    ///     Collapses each run of whitespace in the direct text children of a node down to a single space.
    /// </summary>
    private static void NormaliseTextNodes(HtmlNode node)
    {
        foreach (var child in node.ChildNodes)
        {
            if (child is HtmlTextNode text)
            {
                var value = text.Text;
                if (RequiresCollapsing(value))
                {
                    text.Text = CollapseWhitespace(value);
                }
            }
        }
    }

    /// <summary>Whether a text holds whitespace other than single spaces</summary>
    private static bool RequiresCollapsing(string value)
    {
        // Returns true as soon as it meets a tab, newline, form feed or carriage return, or a
        // space followed by another space. For example, "a  b" and "a\tb" need collapsing but "a
        // b" does not, so text that is already normal keeps its string.
        for (var index = 0; index < value.Length; index++)
        {
            if (IsInlineWhitespace(value[index])
                && (value[index] != ' ' || index + 1 < value.Length && value[index + 1] == ' '))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Keeps one space wherever a whitespace run was, including at either end: "  a \n b  " becomes
    /// " a b ". The trimming passes decide later whether the edge spaces are dropped.
    /// </summary>
    private static string CollapseWhitespace(string value)
    {
        var builder = new StringBuilder(value.Length);
        var pending = false;
        foreach (var character in value)
        {
            if (IsInlineWhitespace(character))
            {
                pending = true;
            }
            else
            {
                if (pending)
                {
                    builder.Append(' ');
                    pending = false;
                }

                builder.Append(character);
            }
        }

        if (pending)
        {
            builder.Append(' ');
        }

        return builder.ToString();
    }

    /// <summary>
    ///     Drops the whitespace at the start of a text node which follows a line start or other whitespace, across
    ///     the boundaries of inline elements.
    /// </summary>
    private static void CollapseWhitespaceAcrossInlineBoundaries(HtmlNode node)
    {
        if (!IsWhitespaceSensitive(node))
        {
            return;
        }

        var atLineStart = true;
        CollapseWhitespaceAcrossInlineBoundaries(node, ref atLineStart);
    }

    /// <summary>
    /// atLineStart is shared across the recursion into inline children, so whitespace state carries
    /// over their boundaries. In "a &lt;b&gt; c&lt;/b&gt;" the first text ends in a space, so " c"
    /// inside b becomes "c".
    /// </summary>
    private static void CollapseWhitespaceAcrossInlineBoundaries(
        HtmlNode node,
        ref bool atLineStart)
    {
        foreach (var child in node.ChildNodes.ToArray())
        {
            if (child is HtmlTextNode text)
            {
                var value = text.Text;
                if (value.Length == 0)
                {
                    continue;
                }

                if (atLineStart)
                {
                    // A text that was only whitespace is removed, and the flag stays true, so the
                    // next text is trimmed too.
                    if (EliminateLeadingWhitespace(text))
                    {
                        continue;
                    }

                    value = text.Text;
                }

                // The next text is trimmed only if this one ends in whitespace.
                atLineStart = IsInlineWhitespace(value[^1]);
                continue;
            }

            if (IsDiscardableComment(child))
            {
                continue;
            }

            // A br or a block restarts the line, and inline elements are walked with the same
            // flag. Any other element, such as img, counts as content and clears the line start.
            if (child.Name == "br" || IsBlockElement(child))
            {
                atLineStart = true;
            }
            else if (IsInlineElement(child))
            {
                CollapseWhitespaceAcrossInlineBoundaries(child, ref atLineStart);
            }
            else
            {
                atLineStart = false;
            }
        }
    }

    /// <summary>
    ///     Removes whitespace-only text nodes which neighbour a block element.
    /// </summary>
    private static void RemoveWhitespaceAroundBlocks(HtmlNode node)
    {
        // Neighbours are found by skipping comments, o:p and other whitespace-only text, so a
        // whitespace node separated from a div by a comment is still removed.
        foreach (var child in node.ChildNodes.ToArray())
        {
            if (IsWhitespaceText(child)
                && (IsBlockElement(PreviousSiblingAcrossComments(child)) || IsBlockElement(NextSiblingAcrossComments(child))))
            {
                child.Remove();
            }
        }
    }

    /// <summary>
    ///     Trims the leading and trailing whitespace of each run of inline children.
    /// </summary>
    private static void TrimInlineRuns(HtmlNode node)
    {
        if (!IsWhitespaceSensitive(node))
        {
            return;
        }

        var children = node.ChildNodes.ToArray();
        for (var index = 0; index < children.Length; index++)
        {
            if (!IsInlinable(children[index]))
            {
                continue;
            }

            // The run grows over consecutive inlinable children (text, comments, inline elements,
            // br, img and o:p); a block or any other element ends it. For [" ", b, div, "x "] the
            // runs are [" ", b] and ["x "].
            var start = index;
            while (index + 1 < children.Length && IsInlinable(children[index + 1]))
            {
                index++;
            }

            var run = children.Skip(start).Take(index - start + 1).ToArray();
            foreach (var child in run)
            {
                // The leading trim moves forward through the run until a child reports content,
                // and the trailing trim then moves backward from the run's end in the same way.
                if (TrimLeadingWhitespace(child))
                {
                    break;
                }
            }

            foreach (var child in Enumerable.Reverse(run))
            {
                if (TrimTrailingWhitespace(child))
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    ///     Trims the whitespace either side of each line break.
    /// </summary>
    private static void TrimAroundLineBreaks(HtmlNode node)
    {
        var children = node.ChildNodes.ToArray();
        for (var index = 0; index < children.Length; index++)
        {
            if (children[index].Name == "br")
            {
                // Trims outward from each br in both directions and stops at the first content.
                // Another br also stops it, because non-inline elements are reported as content.
                TrimBeforeLineBreak(children, index);
                TrimAfterLineBreak(children, index);
            }
        }
    }

    private static void TrimBeforeLineBreak(HtmlNode[] children, int lineBreak)
    {
        for (var index = lineBreak - 1; index >= 0; index--)
        {
            if (TrimTrailingWhitespace(children[index]))
            {
                return;
            }
        }
    }

    private static void TrimAfterLineBreak(HtmlNode[] children, int lineBreak)
    {
        for (var index = lineBreak + 1; index < children.Length; index++)
        {
            if (TrimLeadingWhitespace(children[index]))
            {
                return;
            }
        }
    }

    /// <summary>
    ///     Trims the whitespace at the start and end of a block holding inline content.
    /// </summary>
    private static void TrimBlockContent(HtmlNode node)
    {
        // For "<p> <b> </b> x </p>", the leading pass removes " ", empties b and moves past it
        // because b has no content, then turns " x " into "x ". The trailing pass then makes it
        // "x".
        if (!IsElementWithInlineChildren(node))
        {
            return;
        }

        TrimLeadingWhitespaceOfChildren(node);
        TrimTrailingWhitespaceOfChildren(node);
    }

    private static void TrimLeadingWhitespaceOfChildren(HtmlNode node)
    {
        foreach (var child in node.ChildNodes.ToArray())
        {
            if (TrimLeadingWhitespace(child))
            {
                return;
            }
        }
    }

    private static void TrimTrailingWhitespaceOfChildren(HtmlNode node)
    {
        foreach (var child in Enumerable.Reverse(node.ChildNodes).ToArray())
        {
            if (TrimTrailingWhitespace(child))
            {
                return;
            }
        }
    }

    /// <returns>Whether content was reached, so trimming stops</returns>
    private static bool TrimLeadingWhitespace(HtmlNode node)
    {
        // Returns false, so scanning continues, for a node with no parent, a comment or o:p, text
        // that became empty and was removed, or an inline element with no content left after
        // trimming its children. Returns true for remaining text and for any non-inline element,
        // such as br, img or a block.
        if (node.ParentNode is null || IsDiscardableComment(node))
        {
            return false;
        }

        if (node.NodeType == HtmlNodeType.Text)
        {
            return !EliminateLeadingWhitespace(node);
        }

        if (!IsInlineElement(node))
        {
            return true;
        }

        TrimLeadingWhitespaceOfChildren(node);
        return HasContent(node);
    }

    /// <returns>Whether content was reached, so trimming stops</returns>
    private static bool TrimTrailingWhitespace(HtmlNode node)
    {
        // Mirrors TrimLeadingWhitespace from the end, descending into an inline element's last
        // children first.
        if (node.ParentNode is null || IsDiscardableComment(node))
        {
            return false;
        }

        if (node.NodeType == HtmlNodeType.Text)
        {
            return !EliminateTrailingWhitespace(node);
        }

        if (!IsInlineElement(node))
        {
            return true;
        }

        TrimTrailingWhitespaceOfChildren(node);
        return HasContent(node);
    }

    /// <returns>Whether the text node was left empty and removed</returns>
    private static bool EliminateLeadingWhitespace(HtmlNode node)
    {
        // The cast requires a text node, which callers check first. "  ab" becomes "ab", while
        // all-whitespace text yields an empty string and so removes the node.
        var text = (HtmlTextNode)node;
        var value = text.Text;

        var index = 0;
        while (index < value.Length && IsInlineWhitespace(value[index]))
        {
            index++;
        }

        return SetTextOrRemove(text, index == 0 ? value : value[index..]);
    }

    /// <returns>Whether the text node was left empty and removed</returns>
    private static bool EliminateTrailingWhitespace(HtmlNode node)
    {
        var text = (HtmlTextNode)node;
        var value = text.Text;

        var length = value.Length;
        while (length > 0 && IsInlineWhitespace(value[length - 1]))
        {
            length--;
        }

        return SetTextOrRemove(text, length == value.Length ? value : value[..length]);
    }

    /// <summary>
    /// The returned flag tells callers whether the node is gone, so they keep scanning past it.
    /// </summary>
    private static bool SetTextOrRemove(HtmlTextNode node, string value)
    {
        if (value.Length == 0)
        {
            node.Remove();
            return true;
        }

        node.Text = value;
        return false;
    }

    private static HtmlNode? PreviousSiblingAcrossComments(HtmlNode node)
    {
        var sibling = node.PreviousSibling;
        // Skips comments, o:p elements and whitespace-only text, so a block several such nodes
        // away still counts as the neighbour.
        while (sibling is not null && IsIgnorable(sibling))
        {
            sibling = sibling.PreviousSibling;
        }

        return sibling;
    }

    private static HtmlNode? NextSiblingAcrossComments(HtmlNode node)
    {
        var sibling = node.NextSibling;
        while (sibling is not null && IsIgnorable(sibling))
        {
            sibling = sibling.NextSibling;
        }

        return sibling;
    }

    private static bool IsIgnorable(HtmlNode node) =>
        IsDiscardableComment(node) || IsWhitespaceText(node);

    /// <summary>
    /// Word's o:p placeholder is handled like a comment: it is never content and every pass steps
    /// over it.
    /// </summary>
    private static bool IsDiscardableComment(HtmlNode node) =>
        node.NodeType == HtmlNodeType.Comment || node.Name == "o:p";

    private static bool IsElementWithInlineChildren(HtmlNode node)
    {
        if (node.NodeType != HtmlNodeType.Element || IsPreserved(node))
        {
            return false;
        }

        // Paragraphs, list items and headings always qualify; div, blockquote and center qualify
        // only when every child is text, a comment or a run-content element.
        return node.Name switch
        {
            "p" or "li" or "h1" or "h2" or "h3" or "h4" or "h5" or "h6" => true,
            "div" or "blockquote" or "center" => HasOnlyInlineChildren(node),
            _ => false
        };
    }

    private static bool HasOnlyInlineChildren(HtmlNode node) =>
        node.ChildNodes.All(child => child.NodeType is HtmlNodeType.Comment or HtmlNodeType.Text
            || HtmlNodeExtensions.IsRunContentElement(child));

    /// <summary>
    /// Decides which nodes get TrimInlineRuns and the cross-boundary collapse. center is tested by
    /// name because it is not in BlockContent.
    /// </summary>
    private static bool IsWhitespaceSensitive(HtmlNode node) =>
        node.NodeType == HtmlNodeType.Element
        && !IsPreserved(node)
        && (node.Name == "body"
            || IsBlockElement(node) || node.Name == "center"
            || H.RunContent.Contains(node.Name) && !HtmlNodeExtensions.IsRunContentElement(node));

    private static bool IsInlinable(HtmlNode node)
    {
        var inline = node.NodeType is HtmlNodeType.Comment or HtmlNodeType.Text
                     || IsInlineElement(node)
                     || node.Name
                         is "br"
                         or "img"
                         or "o:p";
        return inline;
    }

    /// <summary>Whether any child holds text other than whitespace or a non-inline element</summary>
    private static bool HasContent(HtmlNode node)
    {
        // Recurses into inline children, so <b><i> </i></b> has no content. <b><br></b> does have
        // content, because br does not count as an inline element here.
        foreach (var child in node.ChildNodes)
        {
            if (child.NodeType == HtmlNodeType.Text)
            {
                if (IsWhitespaceText(child))
                {
                    continue;
                }

                return true;
            }

            if (!IsDiscardableComment(child) && (!IsInlineElement(child) || HasContent(child)))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// br, img and o:p are in RunContent but are excluded here, so they are never descended into.
    /// </summary>
    private static bool IsInlineElement(HtmlNode node) =>
        node.NodeType == HtmlNodeType.Element
        && H.RunContent.Contains(node.Name)
        && node.Name is not ("br" or "img" or "o:p");

    private static bool IsBlockElement(HtmlNode? node) =>
        node is not null && node.NodeType == HtmlNodeType.Element
        && (H.BlockContent.Contains(node.Name) || node.Name == "center");

    private static bool IsPreserved(HtmlNode node) => node.Name == "pre";

    /// <summary>
    /// An empty text also counts as whitespace, because All holds on no characters.
    /// </summary>
    private static bool IsWhitespaceText(HtmlNode node) =>
        node.NodeType == HtmlNodeType.Text && ((HtmlTextNode)node).Text.All(IsInlineWhitespace);

    /// <summary>Characters plain - non-pre-formatted - HTML text collapses down to a single space</summary>
    private static bool IsInlineWhitespace(char character) =>
        character is '\t' or '\n' or '\f' or '\r' or ' ';
}
