/*
 * Gives every node that can sit in a container its sibling links, navigation axes, document-order
 * comparison, deep-equality hooks and text output. Insertion, removal and replacement go through
 * the parent container's InsertContent, InsertContentFirst and RemoveNode, so the node must be
 * attached before any of them. Subclasses supply the deep compare, hash, clone and XmlWriter
 * output. The two comparer classes wrap CompareDocumentOrder and DeepEquals so collections can be
 * sorted and hashed.
 */
using System.Text;
using System.Xml;

namespace Lornetec.Xml;

/// <summary>
/// A node that can sit in a container: siblings are linked both ways, so next and previous are
/// constant time.
/// </summary>
public abstract class XNode : XObject, IReadOnlyXNode
{
    /// <summary>
    /// Sibling links in the parent's child list. NextNode and PreviousNode report null for a
    /// detached node, whatever these fields still hold.
    /// </summary>
    internal XNode? _next;
    internal XNode? _prev;

    private protected XNode()
    {
    }

    public XNode? NextNode => _parent == null ? null : _next;

    public XNode? PreviousNode => _parent == null ? null : _prev;

    public static XNodeEqualityComparer EqualityComparer { get; } = new();

    public static XNodeDocumentOrderComparer DocumentOrderComparer { get; } = new();

    public void AddAfterSelf(object? content)
    {
        var parent = RequireParent();
        parent.InsertContent(content, this, after: true);
    }

    /// <summary>
    /// The cast to object? selects the single-object overload, so the whole array is passed on as
    /// one content value instead of this method calling itself.
    /// </summary>
    public void AddAfterSelf(params object?[] content) => AddAfterSelf((object?)content);

    public void AddBeforeSelf(object? content)
    {
        var parent = RequireParent();
        parent.InsertContent(content, this, after: false);
    }

    public void AddBeforeSelf(params object?[] content) => AddBeforeSelf((object?)content);

    /// <summary>
    /// Detaches this node from its parent; throws when it has none.
    /// </summary>
    public void Remove() => RequireParent().RemoveNode(this);

    /// <summary>
    /// The previous sibling is captured before removal because it is the only marker of position
    /// left afterwards. New content goes after it, or at the front of the parent when this node was
    /// the first child.
    /// </summary>
    public void ReplaceWith(object? content)
    {
        var parent = RequireParent();
        var anchor = _prev;
        parent.RemoveNode(this);
        if (anchor != null)
            parent.InsertContent(content, anchor, after: true);
        else
            parent.InsertContentFirst(content);
    }

    public void ReplaceWith(params object?[] content) => ReplaceWith((object?)content);

    public IEnumerable<XElement> Ancestors() => Ancestors(null);

    public IEnumerable<XElement> Ancestors(XName? name)
    {
        for (var e = Parent; e != null; e = e.Parent)
            if (name == null || e.Name == name) yield return e;
    }

    public IEnumerable<XNode> NodesAfterSelf()
    {
        for (var n = NextNode; n != null; n = n.NextNode) yield return n;
    }

    public IEnumerable<XNode> NodesBeforeSelf()
    {
        // Walks forward from the parent's first child up to this node, so siblings come out in
        // document order, nearest last; a detached node has none.
        if (_parent == null) yield break;
        for (var n = _parent.FirstNode; n != null && n != this; n = n._next) yield return n;
    }

    public IEnumerable<XElement> ElementsAfterSelf() => ElementsAfterSelf(null);

    public IEnumerable<XElement> ElementsAfterSelf(XName? name) =>
        NodesAfterSelf().OfType<XElement>().Where(e => name == null || e.Name == name);

    public IEnumerable<XElement> ElementsBeforeSelf() => ElementsBeforeSelf(null);

    public IEnumerable<XElement> ElementsBeforeSelf(XName? name) =>
        NodesBeforeSelf().OfType<XElement>().Where(e => name == null || e.Name == name);

    /// <summary>
    /// Both throw for nodes in different trees. A null argument counts as earlier, so IsAfter(null)
    /// is true.
    /// </summary>
    public bool IsAfter(XNode? node) => CompareDocumentOrder(this, node) > 0;

    public bool IsBefore(XNode? node) => CompareDocumentOrder(this, node) < 0;

    /// <summary>
    /// Orders two nodes of the same tree; null sorts first. Nodes of different trees throw.
    /// </summary>
    public static int CompareDocumentOrder(XNode? n1, XNode? n2)
    {
        if (ReferenceEquals(n1, n2)) return 0;
        if (n1 == null) return -1;
        if (n2 == null) return 1;
        // Builds root-to-node paths and skips their common prefix. Example: root R has children A
        // then B, and a is inside A. Comparing a with B gives paths [R, A, a] and [R, B]; the
        // prefix ends at i = 1, and B is found after A, so a comes first (-1).
        var path1 = PathFromRoot(n1);
        var path2 = PathFromRoot(n2);
        if (!ReferenceEquals(path1[0], path2[0]))
            throw new InvalidOperationException("A common ancestor is missing.");
        var i = 0;
        while (i < path1.Count && i < path2.Count && ReferenceEquals(path1[i], path2[i])) i++;
        // One is an ancestor of the other: the ancestor comes first.
        if (i == path1.Count) return -1;
        if (i == path2.Count) return 1;
        // If path2[i] is not among the siblings after path1[i], it must come before it, so n1 is
        // the later node.
        for (var n = path1[i]._next; n != null; n = n._next)
            if (ReferenceEquals(n, path2[i])) return -1;
        return 1;
    }

    /// <summary>
    /// Includes the node itself and climbs through _parent, so the topmost container, such as a
    /// document, is the first entry.
    /// </summary>
    private static List<XNode> PathFromRoot(XNode node)
    {
        var path = new List<XNode>();
        for (XNode? n = node; n != null; n = n._parent) path.Add(n);
        path.Reverse();
        return path;
    }

    public static bool DeepEquals(XNode? n1, XNode? n2)
    {
        // Reference equality short-circuits before the subclass compare, and a single null never
        // equals a node.
        if (ReferenceEquals(n1, n2)) return true;
        if (n1 == null || n2 == null) return false;
        return n1.DeepEqualsCore(n2);
    }

    internal abstract bool DeepEqualsCore(XNode other);

    /// <summary>
    /// DeepHashCore must give equal hashes for nodes that DeepEqualsCore treats as equal, since
    /// XNodeEqualityComparer pairs them.
    /// </summary>
    internal abstract int DeepHashCore();

    internal abstract XNode CloneNode();

    public abstract void WriteTo(XmlWriter writer);

    public override string ToString() => ToString(SaveOptions.None);

    public string ToString(SaveOptions options)
    {
        // Indentation is on unless DisableFormatting is set, and duplicate namespace declarations
        // are dropped only with OmitDuplicateNamespaces. Anything but a document is written as a
        // fragment, so a lone text or comment node can be written.
        var settings = new XmlWriterSettings
        {
            OmitXmlDeclaration = true,
            Indent = (options & SaveOptions.DisableFormatting) == 0,
            NamespaceHandling = (options & SaveOptions.OmitDuplicateNamespaces) != 0
                ? NamespaceHandling.OmitDuplicates
                : NamespaceHandling.Default,
            ConformanceLevel = this is XDocument ? ConformanceLevel.Document : ConformanceLevel.Fragment,
        };
        var sb = new StringBuilder();
        // The writers are disposed before the builder is read, which flushes the XmlWriter's
        // buffer; reading sb inside the using block could return partial text.
        using (var sw = new StringWriter(sb, System.Globalization.CultureInfo.InvariantCulture))
        using (var w = XmlWriter.Create(sw, settings))
        {
            if (this is XDocument doc)
                doc.WriteContentTo(w);
            else
                WriteTo(w);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Shared guard for the mutating methods: a detached node has no child list to be inserted into
    /// or removed from.
    /// </summary>
    private XContainer RequireParent() =>
        _parent ?? throw new InvalidOperationException("The parent is missing.");

    /// <summary>
    /// The explicit read-only members forward to the public ones; the IsAfter and IsBefore versions
    /// cast their argument to XNode.
    /// </summary>
    IReadOnlyXElement? IReadOnlyXNode.Parent => Parent;
    IReadOnlyXNode? IReadOnlyXNode.NextNode => NextNode;
    IReadOnlyXNode? IReadOnlyXNode.PreviousNode => PreviousNode;
    IEnumerable<IReadOnlyXElement> IReadOnlyXNode.Ancestors() => Ancestors();
    IEnumerable<IReadOnlyXElement> IReadOnlyXNode.Ancestors(XName? name) => Ancestors(name);
    IEnumerable<IReadOnlyXElement> IReadOnlyXNode.ElementsAfterSelf() => ElementsAfterSelf();
    IEnumerable<IReadOnlyXElement> IReadOnlyXNode.ElementsAfterSelf(XName? name) => ElementsAfterSelf(name);
    IEnumerable<IReadOnlyXElement> IReadOnlyXNode.ElementsBeforeSelf() => ElementsBeforeSelf();
    IEnumerable<IReadOnlyXElement> IReadOnlyXNode.ElementsBeforeSelf(XName? name) => ElementsBeforeSelf(name);
    IEnumerable<IReadOnlyXNode> IReadOnlyXNode.NodesAfterSelf() => NodesAfterSelf();
    IEnumerable<IReadOnlyXNode> IReadOnlyXNode.NodesBeforeSelf() => NodesBeforeSelf();
    bool IReadOnlyXNode.IsAfter(IReadOnlyXNode? node) => IsAfter((XNode?)node);
    bool IReadOnlyXNode.IsBefore(IReadOnlyXNode? node) => IsBefore((XNode?)node);
}

public sealed class XNodeEqualityComparer : IEqualityComparer<XNode>, IEqualityComparer<IReadOnlyXNode>
{
    public bool Equals(XNode? x, XNode? y) => XNode.DeepEquals(x, y);

    /// <summary>
    /// A null object hashes to 0, matching DeepEquals, which treats two nulls as equal.
    /// </summary>
    public int GetHashCode(XNode obj) => obj == null ? 0 : obj.DeepHashCore();

    bool IEqualityComparer<IReadOnlyXNode>.Equals(IReadOnlyXNode? x, IReadOnlyXNode? y) => XNode.DeepEquals((XNode?)x, (XNode?)y);

    int IEqualityComparer<IReadOnlyXNode>.GetHashCode(IReadOnlyXNode obj) => GetHashCode((XNode)obj);
}

public sealed class XNodeDocumentOrderComparer : IComparer<XNode>, IComparer<IReadOnlyXNode>
{
    public int Compare(XNode? x, XNode? y) => XNode.CompareDocumentOrder(x, y);

    int IComparer<IReadOnlyXNode>.Compare(IReadOnlyXNode? x, IReadOnlyXNode? y) => XNode.CompareDocumentOrder((XNode?)x, (XNode?)y);
}
