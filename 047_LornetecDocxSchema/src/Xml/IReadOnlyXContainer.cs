/*
 * Adds child navigation to the read-only node view: first and last child, child and descendant
 * nodes, and lookups of child or descendant elements by name. Each result is another read-only
 * view, never a writable node.
 */
namespace Lornetec.Xml;

/// <summary>
/// Read-only view of a node that has children.
/// </summary>
public interface IReadOnlyXContainer : IReadOnlyXNode
{
    IReadOnlyXNode? FirstNode { get; }

    IReadOnlyXNode? LastNode { get; }

    IEnumerable<IReadOnlyXNode> Nodes();

    IEnumerable<IReadOnlyXNode> DescendantNodes();

    IReadOnlyXElement? Element(XName name);

    IEnumerable<IReadOnlyXElement> Elements();

    IEnumerable<IReadOnlyXElement> Elements(XName? name);

    IEnumerable<IReadOnlyXElement> Descendants();

    IEnumerable<IReadOnlyXElement> Descendants(XName? name);
}
