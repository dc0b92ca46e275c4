/*
 * Moves move-range start and end markers that sit outside any paragraph into paragraph content.
 * Hoist collects the stray markers in document order and numbers every element in one pre-order
 * walk. For each marker it then picks a target with NextParagraph or PreviousParagraph, both of
 * which search the sorted paragraph positions through FirstAfter. Every target is chosen before
 * any marker is detached, because the lookups read each marker's position and parent. Markers with
 * no target stay where they are, and the body is edited in place and returned.
 */
using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Model;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Hoists block-level move range markup (<c>w:moveFromRangeStart</c>,
/// <c>w:moveFromRangeEnd</c>, <c>w:moveToRangeStart</c>, <c>w:moveToRangeEnd</c>)
/// into neighbouring paragraphs so the ranges are carried by inline content.
/// </summary>
internal static class CommentAnchorHoister
{
    // A range start moves to the head of the next paragraph, a range end to the
    // tail of the previous one; either falls back to the other side when its
    // own side has no paragraph.
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static Body Hoist(Body body)
    {
        var markers = FindBlockLevelMarkers(body).ToList();
        // A body without stray markers is returned untouched, skipping the full walk.
        if (markers.Count == 0)
            return body;

        // Document-order index of every element, and every paragraph in document order.
        var order = new Dictionary<OpenXmlElement, int>(ReferenceEqualityComparer.Instance);
        var paragraphs = new List<Paragraph>();
        var stack = new Stack<OpenXmlElement>();
        stack.Push(body);
        while (stack.TryPop(out OpenXmlElement? element))
        {
            order[element] = order.Count;
            if (element is Paragraph paragraph)
                paragraphs.Add(paragraph);
            // Children are pushed last-first so they pop first-first, which makes the counter a
            // pre-order document index. As a result paragraphOrders is ascending, as FirstAfter's
            // binary search requires.
            for (var i = element.ChildElements.Count - 1; i >= 0; i--)
                stack.Push(element.ChildElements[i]);
        }
        var paragraphOrders = paragraphs.Select(paragraph => order[paragraph]).ToArray();

        var moves = new List<(OpenXmlElement Marker, Paragraph Paragraph, bool ToHead)>();
        foreach (var marker in markers)
        {
            var position = order[marker];
            var next = NextParagraph(position, paragraphs, paragraphOrders);
            var previous = PreviousParagraph(marker, position, paragraphs, paragraphOrders);
            var toHead = marker is MoveFromRangeStart or MoveToRangeStart ? next is not null : previous is null;
            var target = toHead ? next : previous;
            // When neither side has a suitable paragraph, target is null and the marker is left
            // where it is.
            if (target is not null)
                moves.Add((marker, target, toHead));
        }

        // Detaching happens only after every target is chosen, because PreviousParagraph reads
        // each marker's Parent.
        RemoveAll(moves.Select(static move => move.Marker));

        // Tracks the last marker placed at each paragraph head, so several markers hoisted into
        // one paragraph keep their document order instead of reversing.
        var headCursors = new Dictionary<Paragraph, OpenXmlElement>(ReferenceEqualityComparer.Instance);
        foreach (var (marker, paragraph, toHead) in moves)
            if (toHead)
                PrependToHead(paragraph, marker, headCursors);
            else
                paragraph.AppendChild(marker);
        return body;
    }

    /// <summary>Detach each marker from its place.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void RemoveAll(IEnumerable<OpenXmlElement> markers)
    {
        foreach (OpenXmlElement marker in markers)
            marker.Remove();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static IEnumerable<OpenXmlElement> FindBlockLevelMarkers(Body body)
    {
        var found = new List<OpenXmlElement>();
        var stack = new Stack<OpenXmlElement>();
        stack.Push(body);
        while (stack.TryPop(out OpenXmlElement? node))
        {
            // A marker inside a paragraph is not collected and the walk goes on into its children,
            // while a collected marker's own children are not visited.
            if (node is MoveFromRangeStart or MoveFromRangeEnd or MoveToRangeStart or MoveToRangeEnd
                && !IsInsideParagraph(node))
                found.Add(node);
            else
                for (var i = node.ChildElements.Count - 1; i >= 0; i--)
                    stack.Push(node.ChildElements[i]);
        }
        return found; // document order
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool IsInsideParagraph(OpenXmlElement element)
    {
        while (element.Parent is { } parent)
            if (parent is Paragraph)
                return true;
            else
                element = parent;
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static Paragraph? NextParagraph(int position, List<Paragraph> paragraphs, int[] paragraphOrders)
    {
        // Paragraphs that have a paragraph ancestor are skipped, so only paragraphs with no
        // enclosing paragraph are chosen.
        for (var index = FirstAfter(paragraphOrders, position); index < paragraphs.Count; index++)
            if (!IsInsideParagraph(paragraphs[index]))
                return paragraphs[index];
        return null;
    }

    /// <summary>The index of the first paragraph that follows <paramref name="position"/> in document order.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static int FirstAfter(int[] paragraphOrders, int position)
    {
        var index = Array.BinarySearch(paragraphOrders, position);
        // Markers are never paragraphs, so the search usually misses. Example: with paragraph
        // positions [1, 5, 9] and a marker at 6, BinarySearch returns ~2, giving index 2 (position
        // 9), and PreviousParagraph starts from index 1 (position 5).
        return index >= 0 ? index + 1 : ~index;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static Paragraph? PreviousParagraph(OpenXmlElement marker, int position, List<Paragraph> paragraphs, int[] paragraphOrders)
    {
        for (var index = FirstAfter(paragraphOrders, position) - 1; index >= 0; index--)
            if (!IsInsideParagraph(paragraphs[index])
                && marker.Parent is { } container && IsAncestorOf(container, paragraphs[index]))
                return paragraphs[index];
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static bool IsAncestorOf(OpenXmlElement candidate, OpenXmlElement element)
    {
        for (var parent = element.Parent; parent is not null; parent = parent.Parent)
            if (ReferenceEquals(parent, candidate))
                return true;
        return false;
    }

    /// <summary>Inline a marker at the head of the paragraph: after its properties and any marker already placed there.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void PrependToHead(Paragraph paragraph, OpenXmlElement marker, Dictionary<Paragraph, OpenXmlElement> headCursors)
    {
        // The marker goes after the last marker already placed at this head. Failing that, it goes
        // just after the paragraph properties so they stay first, or otherwise becomes the first
        // child.
        if (headCursors.TryGetValue(paragraph, out var cursor))
            cursor.InsertAfterSelf(marker);
        else if (paragraph.ParagraphProperties is { } properties)
            properties.InsertAfterSelf(marker);
        else
            paragraph.PrependChild(marker);
        headCursors[paragraph] = marker;
    }
}
