/*
 * Keeps a container's children as a doubly linked list, held by _first and _last plus each node's
 * _parent, _prev and _next links, which Link and RemoveNode keep in step. Add, AddFirst and
 * ReplaceNodes pass content through Flatten, which reduces it to strings, nodes and attributes.
 * InsertItems then links those one by one after a predecessor that moves forward. Subclasses hook
 * in through ValidateChild, AddAttributeItem, OnEmptyStringAdded and OnNodesRemoved. Traversals
 * follow the links directly instead of recursing.
 */
using System.Collections;

namespace Lornetec.Xml;

/// <summary>
/// A node with child nodes (element or document). Content passed to Add and friends is
/// flattened: nulls are skipped, sequences are expanded, strings become text (merged with an
/// adjacent text node), other values are written as XML strings, and nodes or attributes that
/// already have a parent are copied rather than moved.
/// </summary>
public abstract class XContainer : XNode, IReadOnlyXContainer
{
    /// <summary>
    /// Ends of the child list, null together when there are no children; every linked child has
    /// _parent set to this container.
    /// </summary>
    internal XNode? _first;
    internal XNode? _last;

    private protected XContainer()
    {
    }

    public XNode? FirstNode => _first;

    public XNode? LastNode => _last;

    /// <summary>
    /// When the container is empty, _last is null, which InsertItems treats as inserting at the
    /// start.
    /// </summary>
    public void Add(object? content) => InsertContent(content, _last, after: true);

    public void Add(params object?[] content) => Add((object?)content);

    public void AddFirst(object? content) => InsertContentFirst(content);

    public void AddFirst(params object?[] content) => AddFirst((object?)content);

    public IEnumerable<XNode> Nodes()
    {
        for (var n = _first; n != null;)
        {
            // Read the next link first so the caller may remove the yielded node.
            var next = n._parent == this ? n._next : null;
            yield return n;
            n = next;
        }
    }

    public IEnumerable<XNode> DescendantNodes() => DescendantNodesCore(false);

    internal IEnumerable<XNode> DescendantNodesCore(bool self)
    {
        if (self) yield return this;
        XNode? n = this;
        // Preorder walk without recursion: it steps down to the first child when there is one.
        // Otherwise it climbs until it finds a node with a next sibling, and it stops on climbing
        // back to this container. For a with children b (holding c) and d, the order is b, c, d.
        while (true)
        {
            if (n is XContainer c && c._first != null)
            {
                n = c._first;
            }
            else
            {
                while (n != null && n != this && n._next == null) n = n._parent;
                if (n == null || n == this) yield break;
                n = n._next;
            }
            yield return n!;
        }
    }

    /// <summary>
    /// Scans direct children only and returns the first match, or null.
    /// </summary>
    public XElement? Element(XName name)
    {
        for (var n = _first; n != null; n = n._next)
            if (n is XElement e && e.Name == name) return e;
        return null;
    }

    public IEnumerable<XElement> Elements() => Elements(null);

    public IEnumerable<XElement> Elements(XName? name)
    {
        foreach (var n in Nodes())
            if (n is XElement e && (name == null || e.Name == name)) yield return e;
    }

    public IEnumerable<XElement> Descendants() => Descendants(null);

    public IEnumerable<XElement> Descendants(XName? name) =>
        DescendantNodesCore(false).OfType<XElement>().Where(e => name == null || e.Name == name);

    /// <summary>
    /// Removes all child nodes (attributes stay).
    /// </summary>
    public void RemoveNodes()
    {
        // Each child's links are cleared so it becomes detached, and FlattenInto can then add it
        // elsewhere without cloning it.
        var n = _first;
        while (n != null)
        {
            var next = n._next;
            n._parent = null;
            n._next = n._prev = null;
            n = next;
        }
        _first = _last = null;
        OnNodesRemoved();
    }

    public void ReplaceNodes(object? content)
    {
        // Snapshot first: the content may be a lazy query over the nodes being removed.
        var items = Flatten(content);
        // Flatten ran while the current children were still attached, so any of them named in
        // content were cloned; the new content holds copies, not the nodes just removed.
        RemoveNodes();
        InsertItems(items, _last, after: true);
    }

    public void ReplaceNodes(params object?[] content) => ReplaceNodes((object?)content);

    private protected virtual void OnNodesRemoved()
    {
    }

    internal void InsertContentFirst(object? content)
    {
        var items = Flatten(content);
        if (_first == null)
            InsertItems(items, null, after: true);
        else
            InsertItems(items, _first, after: false);
    }

    internal void InsertContent(object? content, XNode? anchor, bool after) =>
        InsertItems(Flatten(content), anchor, after);

    /// <summary>
    /// prev advances after every linked node, so items land in their flattened order right after
    /// the anchor.
    /// </summary>
    private void InsertItems(List<object> items, XNode? anchor, bool after)
    {
        // Convert "before anchor" into "after the anchor's predecessor" (null = at the start).
        XNode? prev = after ? anchor : anchor!._prev;
        foreach (var item in items)
        {
            // Attributes go to the subclass and do not move prev; the base class rejects them.
            if (item is XAttribute attribute)
            {
                AddAttributeItem(attribute);
                continue;
            }
            if (item is string s)
            {
                // A string joins a directly preceding node of exact type XText; a subtype of XText
                // is not merged into. An empty string after such text is absorbed there.
                if (prev is XText t && t.GetType() == typeof(XText))
                {
                    t.Value += s;
                    continue;
                }
                // Empty text with nothing to merge into creates no node; the hook lets an element
                // remember it.
                if (s.Length == 0)
                {
                    OnEmptyStringAdded();
                    continue;
                }
                var text = new XText(s);
                Link(text, prev);
                prev = text;
                continue;
            }
            // Flatten yields only strings, nodes and attributes, so this is a node, and it is
            // validated before being linked.
            var node = (XNode)item;
            ValidateChild(node);
            Link(node, prev);
            prev = node;
        }
    }

    private protected virtual void OnEmptyStringAdded()
    {
    }

    private protected virtual void AddAttributeItem(XAttribute attribute) =>
        throw new ArgumentException("An attribute cannot be added to content.");

    private protected virtual void ValidateChild(XNode node)
    {
    }

    /// <summary>
    /// Splices node in after prev, or at the front when prev is null, and moves _last when the node
    /// ends up last.
    /// </summary>
    private void Link(XNode node, XNode? prev)
    {
        node._parent = this;
        node._prev = prev;
        if (prev == null)
        {
            node._next = _first;
            if (_first != null) _first._prev = node;
            _first = node;
        }
        else
        {
            node._next = prev._next;
            if (prev._next != null) prev._next._prev = node;
            prev._next = node;
        }
        if (node._next == null) _last = node;
    }

    /// <summary>
    /// Unlinks in constant time; node must be a child of this container, because the fallbacks
    /// update this container's _first and _last.
    /// </summary>
    internal void RemoveNode(XNode node)
    {
        if (node._prev != null) node._prev._next = node._next; else _first = node._next;
        if (node._next != null) node._next._prev = node._prev; else _last = node._prev;
        node._parent = null;
        node._next = node._prev = null;
    }

    private List<object> Flatten(object? content)
    {
        var items = new List<object>();
        FlattenInto(content, items);
        return items;
    }

    private void FlattenInto(object? content, List<object> items)
    {
        switch (content)
        {
            case null:
                return;
            case string s:
                items.Add(s);
                return;
            case XNode node:
                // A node already in a tree is cloned rather than moved. So is the top of this
                // container's own tree, which has no parent but would otherwise become its own
                // descendant.
                items.Add(node._parent != null || IsRootOf(node) ? node.CloneNode() : node);
                return;
            case XAttribute attribute:
                items.Add(attribute._parent != null ? new XAttribute(attribute) : attribute);
                return;
            // Strings are matched earlier, so only other sequences reach here; they are expanded
            // recursively, and nested arrays end up as one flat list.
            case IEnumerable sequence:
                foreach (var o in sequence) FlattenInto(o, items);
                return;
            default:
                // Any other value becomes its XML string form and then follows the string rules.
                items.Add(XmlValue.ToXmlString(content));
                return;
        }
    }

    /// <summary>
    /// Ancestors below the top already have a parent and are cloned for that reason, so only the
    /// top of the tree needs this check.
    /// </summary>
    private bool IsRootOf(XNode node)
    {
        XNode root = this;
        while (root._parent != null) root = root._parent;
        return ReferenceEquals(root, node);
    }

    /// <summary>
    /// prev starts at null, so the copies go in at the front in order; this equals appending only
    /// on an empty container, such as a freshly built copy.
    /// </summary>
    internal void CloneNodesFrom(XContainer other)
    {
        XNode? prev = null;
        for (var n = other._first; n != null; n = n._next)
        {
            var copy = n.CloneNode();
            Link(copy, prev);
            prev = copy;
        }
    }

    /// <summary>
    /// Explicit implementations forward the read-only interface to the public members, so both
    /// views share one behaviour.
    /// </summary>
    IReadOnlyXNode? IReadOnlyXContainer.FirstNode => FirstNode;
    IReadOnlyXNode? IReadOnlyXContainer.LastNode => LastNode;
    IEnumerable<IReadOnlyXNode> IReadOnlyXContainer.Nodes() => Nodes();
    IEnumerable<IReadOnlyXNode> IReadOnlyXContainer.DescendantNodes() => DescendantNodes();
    IReadOnlyXElement? IReadOnlyXContainer.Element(XName name) => Element(name);
    IEnumerable<IReadOnlyXElement> IReadOnlyXContainer.Elements() => Elements();
    IEnumerable<IReadOnlyXElement> IReadOnlyXContainer.Elements(XName? name) => Elements(name);
    IEnumerable<IReadOnlyXElement> IReadOnlyXContainer.Descendants() => Descendants();
    IEnumerable<IReadOnlyXElement> IReadOnlyXContainer.Descendants(XName? name) => Descendants(name);
}
