/*
 * Extends the read-only container with what an element adds: its name and text value, its
 * attributes, axes that include the element itself, and namespace lookups in scope. Each
 * navigation member returns another read-only view. Clone is the only member that returns a
 * writable XElement.
 */
namespace Lornetec.Xml;

/// <summary>
/// Read-only view of an element. <see cref="Clone"/> gives a detached, writable deep copy.
/// </summary>
public interface IReadOnlyXElement : IReadOnlyXContainer
{
    XName Name { get; }

    string Value { get; }

    bool HasAttributes { get; }

    bool HasElements { get; }

    bool IsEmpty { get; }

    IReadOnlyXAttribute? FirstAttribute { get; }

    IReadOnlyXAttribute? LastAttribute { get; }

    IReadOnlyXAttribute? Attribute(XName name);

    IEnumerable<IReadOnlyXAttribute> Attributes();

    IEnumerable<IReadOnlyXAttribute> Attributes(XName? name);

    IEnumerable<IReadOnlyXElement> AncestorsAndSelf();

    IEnumerable<IReadOnlyXElement> AncestorsAndSelf(XName? name);

    IEnumerable<IReadOnlyXElement> DescendantsAndSelf();

    IEnumerable<IReadOnlyXElement> DescendantsAndSelf(XName? name);

    IEnumerable<IReadOnlyXNode> DescendantNodesAndSelf();

    XNamespace GetDefaultNamespace();

    XNamespace? GetNamespaceOfPrefix(string prefix);

    /// <summary>
    /// This is the reverse of GetNamespaceOfPrefix. XAttribute.ToString asks its writable parent
    /// element's GetPrefixOfNamespace for the prefix it writes.
    /// </summary>
    string? GetPrefixOfNamespace(XNamespace ns);

    XElement Clone();
}
