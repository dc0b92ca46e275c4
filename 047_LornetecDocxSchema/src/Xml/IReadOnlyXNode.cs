/*
 * Base of the read-only views. It covers sibling, parent and ancestor navigation, document-order
 * comparison, typed annotation lookup and serialization, and none of these change the tree. Parent
 * and the axis methods return read-only element views, while Document returns the writable
 * XDocument.
 */
namespace Lornetec.Xml;

/// <summary>
/// Read-only view of a node: navigation and serialization, no mutation.
/// </summary>
public interface IReadOnlyXNode
{
    System.Xml.XmlNodeType NodeType { get; }

    IReadOnlyXElement? Parent { get; }

    XDocument? Document { get; }

    IReadOnlyXNode? NextNode { get; }

    IReadOnlyXNode? PreviousNode { get; }

    IEnumerable<IReadOnlyXElement> Ancestors();

    IEnumerable<IReadOnlyXElement> Ancestors(XName? name);

    IEnumerable<IReadOnlyXElement> ElementsAfterSelf();

    IEnumerable<IReadOnlyXElement> ElementsAfterSelf(XName? name);

    IEnumerable<IReadOnlyXElement> ElementsBeforeSelf();

    IEnumerable<IReadOnlyXElement> ElementsBeforeSelf(XName? name);

    IEnumerable<IReadOnlyXNode> NodesAfterSelf();

    IEnumerable<IReadOnlyXNode> NodesBeforeSelf();

    bool IsAfter(IReadOnlyXNode? node);

    bool IsBefore(IReadOnlyXNode? node);

    T? Annotation<T>() where T : class;

    IEnumerable<T> Annotations<T>() where T : class;

    /// <summary>
    /// Writes into a writer the caller supplies and owns. XAttribute.ToString uses the same kind of
    /// XmlWriter, set up for fragments.
    /// </summary>
    void WriteTo(System.Xml.XmlWriter writer);

    string ToString(SaveOptions options);
}
