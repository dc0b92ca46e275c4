namespace Lornetec.Xml;

public static class ReadOnlyXNodeExtensions
{
    /// <summary>
    /// Read-only counterpart of <see cref="XNodeExtensions.Descendants(XElement, XName?, Func{XElement, bool})"/>:
    /// descendants in document order with this name (any name when null), not entering the
    /// children of an element for which descend returns false (that element itself is still
    /// considered).
    /// </summary>
    public static IEnumerable<IReadOnlyXElement> Descendants(this IReadOnlyXElement element, XName? name, Func<IReadOnlyXElement, bool> descend)
    {
        foreach (var child in element.Elements())
        {
            if (name == null || child.Name == name) yield return child;
            if (!descend(child)) continue;
            foreach (var d in child.Descendants(name, descend)) yield return d;
        }
    }
}
