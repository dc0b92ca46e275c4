namespace Lornetec.Xml;

/// <summary>
/// Copies of an element with some children or attributes left out or transformed, and walks over
/// the elements before or after an element in document order.
/// </summary>
public static class XElementCloneWalkExtensions
{
    /// <summary>A deep copy without the direct child elements named in <paramref name="names"/>.</summary>
    public static XElement CloneExcludingElements(this XElement element, params XName[] names)
    {
        var clone = element.Clone();
        clone.Elements().Where(e => names.Contains(e.Name)).ToArray().Remove();
        return clone;
    }

    /// <summary>A deep copy without the attributes named in <paramref name="names"/>.</summary>
    public static XElement CloneExcludingAttributes(this XElement element, params XName[] names)
    {
        var clone = element.Clone();
        clone.Attributes().Where(a => names.Contains(a.Name)).ToArray().Remove();
        return clone;
    }

    /// <summary>
    /// A deep copy in which each direct child element whose name has a transform is replaced by the
    /// transform's result, or removed when the result is null. The transform receives the copied
    /// child.
    /// </summary>
    public static XElement CloneWithTransformedElements(
        this XElement element,
        params (XName name, Func<XElement, XElement?> transform)[] transforms)
    {
        var clone = element.Clone();
        foreach (var child in clone.Elements().ToList())
        {
            foreach (var (name, transform) in transforms)
            {
                if (child.Name != name)
                {
                    continue;
                }

                var replacement = transform(child);
                if (replacement is null)
                {
                    child.Remove();
                }
                else if (!ReferenceEquals(replacement, child))
                {
                    child.ReplaceWith(replacement);
                }

                break;
            }
        }

        return clone;
    }

    /// <summary>
    /// The elements that follow <paramref name="element"/> in document order, not counting its own
    /// descendants: each following sibling and its descendants, then the same for each ancestor's
    /// following siblings.
    /// </summary>
    public static IEnumerable<XElement> DfsWalkAfterSelf(this XElement element)
    {
        for (XElement? current = element; current != null; current = current.Parent)
        {
            foreach (var sibling in current.ElementsAfterSelf())
            {
                foreach (var e in sibling.DescendantsAndSelf())
                {
                    yield return e;
                }
            }
        }
    }

    /// <summary>
    /// The elements that precede <paramref name="element"/>, nearest first (reverse document order),
    /// not counting its ancestors.
    /// </summary>
    public static IEnumerable<XElement> DfsWalkBeforeSelf(this XElement element)
    {
        for (XElement? current = element; current != null; current = current.Parent)
        {
            foreach (var sibling in current.ElementsBeforeSelf().Reverse())
            {
                foreach (var e in sibling.DescendantsAndSelf().Reverse())
                {
                    yield return e;
                }
            }
        }
    }

    /// <summary>
    /// Puts the element built by <paramref name="replacement"/> where <paramref name="element"/> was.
    /// The element is detached before <paramref name="replacement"/> runs, so the replacement can
    /// take it in as a child (wrapping it). Returns the replacement.
    /// </summary>
    public static XElement ReplaceWith(this XElement element, Func<XElement, XElement> replacement)
    {
        var placeholder = new XComment(string.Empty);
        element.AddBeforeSelf(placeholder);
        element.Remove();
        var result = replacement(element);
        placeholder.ReplaceWith(result);
        return result;
    }

    /// <summary>
    /// Descendants of a container (a document or an element) named <paramref name="name"/> (all when
    /// null), entering only the children for which <paramref name="descend"/> is true.
    /// </summary>
    public static IEnumerable<XElement> Descendants(this XContainer container, XName? name, Func<XElement, bool> descend)
    {
        foreach (var child in container.Elements())
        {
            if (name == null || child.Name == name) yield return child;
            if (!descend(child)) continue;
            foreach (var d in child.Descendants(name, descend)) yield return d;
        }
    }
}
