using System.Globalization;

namespace Lornetec.Xml;

/// <summary>
/// Helpers over elements and names that the document code uses everywhere: null-tolerant
/// attribute reads, pruned and post-order walks, and shallow copies.
/// </summary>
public static class XNodeExtensions
{
    /// <summary>
    /// The attribute's value, or null when the element has no such attribute.
    /// </summary>
    public static string? AttributeValue(this IReadOnlyXElement element, XName name) =>
        element.Attribute(name)?.Value;

    /// <summary>
    /// The attribute's value as an integer; null when the attribute is missing or not an
    /// integer.
    /// </summary>
    public static int? AttributeIntegerValue(this IReadOnlyXElement element, XName name) =>
        int.TryParse(element.Attribute(name)?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
            ? value
            : null;

    /// <summary>
    /// An attribute with this name and value, or null when the value is null (so it can be passed
    /// straight into element content, where null is skipped).
    /// </summary>
    public static XAttribute? ToAttributeIfNotNull(this XName name, object? value) =>
        value == null ? null : new XAttribute(name, value);

    /// <summary>
    /// The existing attribute, or a new empty-valued one added to the element; created tells
    /// which.
    /// </summary>
    public static (XAttribute attribute, bool created) GetOrCreateAttribute(this XElement element, XName name)
    {
        var attribute = element.Attribute(name);
        if (attribute != null) return (attribute, false);
        attribute = new XAttribute(name, string.Empty);
        element.Add(attribute);
        return (attribute, true);
    }

    /// <summary>
    /// A detached element with the same name and attributes and no child nodes.
    /// </summary>
    public static XElement CloneWithoutChildren(this IReadOnlyXElement element) =>
        new(element.Name, element.Attributes().Select(a => new XAttribute(a.Name, a.Value)));

    /// <summary>
    /// Child elements of the parent strictly after start and strictly before end; a null start
    /// means from the first child, a null end means to the last.
    /// </summary>
    public static IEnumerable<XElement> ChildrenBetweenExclusive(this XElement parent, XElement? start, XElement? end)
    {
        var started = start == null;
        foreach (var child in parent.Elements())
        {
            if (!started)
            {
                started = child == start;
                continue;
            }
            if (child == end) yield break;
            yield return child;
        }
    }

    /// <summary>
    /// Descendants in document order with this name (any name when null), not entering the
    /// children of an element for which descend returns false (that element itself is still
    /// considered).
    /// </summary>
    public static IEnumerable<XElement> Descendants(this XElement element, XName? name, Func<XElement, bool> descend)
    {
        foreach (var child in element.Elements())
        {
            if (name == null || child.Name == name) yield return child;
            if (!descend(child)) continue;
            foreach (var d in child.Descendants(name, descend)) yield return d;
        }
    }

    /// <summary>
    /// Descendants, where an element named trimName is returned but not entered.
    /// </summary>
    public static IEnumerable<XElement> DescendantsTrimmed(this XElement element, XName trimName) =>
        element.Descendants(null, e => e.Name != trimName);

    /// <summary>
    /// Like <see cref="Descendants(XElement, XName?, Func{XElement, bool})"/> but in post-order:
    /// every element comes after all of its descendants, so callers may remove or replace an
    /// element when it is yielded once its children have been visited.
    /// </summary>
    public static IEnumerable<XElement> PostOrderDescendants(this XElement element, XName? name = null, Func<XElement, bool>? predicate = null)
    {
        // Snapshot the children so replacing a yielded element does not break the walk.
        foreach (var child in element.Elements().ToList())
        {
            if (predicate == null || predicate(child))
                foreach (var d in child.PostOrderDescendants(name, predicate)) yield return d;
            if (name == null || child.Name == name) yield return child;
        }
    }
}
