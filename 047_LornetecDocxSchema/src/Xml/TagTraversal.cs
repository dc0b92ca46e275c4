namespace Lornetec.Xml;

/// <summary>
/// Whether a tag walk is at an element's start tag or at its end tag.
/// </summary>
public enum TraversalEvent
{
    Start,
    End,
}

public static class TagTraversalExtensions
{
    /// <summary>
    /// Walks the element and its descendants the way a reader meets their tags: each element is
    /// reported at its start tag, then its child elements in document order, then at its end tag.
    /// An element for which termination returns true is reported (start and end) but not entered;
    /// a null termination walks everything.
    /// </summary>
    public static IEnumerable<(XElement Element, TraversalEvent Event)> DescendantAndSelfTags(
        this XElement element, Func<XElement, bool>? termination = null)
    {
        var stack = new Stack<(XElement Element, IEnumerator<XElement>? Children)>();

        yield return (element, TraversalEvent.Start);
        stack.Push((element, termination?.Invoke(element) == true ? null : element.Elements().ToList().GetEnumerator()));

        while (stack.Count > 0)
        {
            var (current, children) = stack.Peek();
            if (children is not null && children.MoveNext())
            {
                var child = children.Current;
                yield return (child, TraversalEvent.Start);
                stack.Push((child, termination?.Invoke(child) == true ? null : child.Elements().ToList().GetEnumerator()));
            }
            else
            {
                stack.Pop();
                yield return (current, TraversalEvent.End);
            }
        }
    }

    /// <summary>
    /// Descendants in document order whose name is any of the given names.
    /// </summary>
    public static IEnumerable<XElement> Descendants(this XContainer container, params XName[] names) =>
        container.Descendants().Where(e => names.Contains(e.Name));
}
