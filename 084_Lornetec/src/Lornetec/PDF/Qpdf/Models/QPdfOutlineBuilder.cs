using System.Collections.Generic;

namespace Lornetec.PDF.Qpdf.Models;

/// <summary>
/// Builder for the document /Outlines tree. Wraps the document's /Type /Outlines dict
/// (creating it when absent) and auto-manages /First, /Last, and /Count as children are appended.
///
/// Call <see cref="SetOpenByDefault"/> to flip <c>/PageMode</c> to <c>/UseOutlines</c>,
/// so PDF readers open with the bookmark panel rather than the page thumbnails.
/// </summary>
public sealed class QPdfOutlineBuilder
{
    private readonly QPdfDoc _doc;
    private readonly QPdfDict _root;
    private int _totalDescendants;

    private QPdfOutlineBuilder(QPdfDoc doc, QPdfDict rootDict)
    {
        _doc = doc;
        _root = rootDict;
    }

    internal QPdfContext Context => _doc.Context;
    internal QPdfDoc Doc => _doc;

    /// <summary>
    /// An existing /Outlines dict is reused as is. A new one is created and attached to the catalog
    /// only when none is present.
    /// </summary>
    public static QPdfOutlineBuilder ForDocument(QPdfDoc doc)
    {
        QPdfDict outlinesDict = doc.Root.GetValueOrDefault<QPdfDict>("/Outlines");

        if (outlinesDict == null)
        {
            outlinesDict = doc.Context.CreateDict(true);
            outlinesDict.ReplaceKey("/Type", doc.Context.CreateName("/Outlines"));
            doc.Root.ReplaceKey("/Outlines", outlinesDict);
        }

        QPdfOutlineBuilder builder = new QPdfOutlineBuilder(doc, outlinesDict);
        if (outlinesDict.TryGetValue("/Count", out QPdfInteger existingCount))
            builder._totalDescendants = existingCount.Value;

        return builder;
    }

    public void SetOpenByDefault()
    {
        _doc.Root.ReplaceKey("/PageMode", Context.CreateName("/UseOutlines"));
    }

    public void ClearAll()
    {
        _root.RemoveKey("/First");
        _root.RemoveKey("/Last");
        _root.RemoveKey("/Count");
        _totalDescendants = 0;
    }

    public QPdfOutlineNode AddChild(string title, int? pageIndex = null, double? top = null)
    {
        // The node's /Parent points at the /Outlines dict, not at another node, so the root-level
        // /Count has to be kept up to date here.
        QPdfOutlineNode node = QPdfOutlineNode.CreateUnderRoot(this, title, pageIndex, top);
        AppendToRoot(node);
        return node;
    }

    public QPdfOutlineNode PrependChild(string title, int? pageIndex = null, double? top = null)
    {
        QPdfOutlineNode node = QPdfOutlineNode.CreateUnderRoot(this, title, pageIndex, top);
        InsertAtRootStart(node);
        return node;
    }

    private void AppendToRoot(QPdfOutlineNode c)
    {
        QPdfDict last = _root.GetValueOrDefault<QPdfDict>("/Last");

        if (last == null)
        {
            _root.ReplaceKey("/First", c.Dict);
        }
        else
        {
            // The new item is linked after the current last one before /Last moves, so the /Prev
            // and /Next chain stays continuous.
            c.Dict.ReplaceKey("/Prev", last);
            last.ReplaceKey("/Next", c.Dict);
        }

        _root.ReplaceKey("/Last", c.Dict);

        _totalDescendants++;
        // The root /Count is the total of all items in the tree, not just the direct children. For
        // example, two root items where one has a single child gives a /Count of 3.
        _root.ReplaceKey("/Count", Context.CreateInteger(_totalDescendants));
    }

    private void InsertAtRootStart(QPdfOutlineNode c)
    {
        QPdfDict first = _root.GetValueOrDefault<QPdfDict>("/First");

        if (first == null)
        {
            _root.ReplaceKey("/First", c.Dict);
            _root.ReplaceKey("/Last", c.Dict);
        }
        else
        {
            // Prepending only rewires the old first item and /First, and /Last stays where it was.
            // When the tree was empty, the new item is both first and last.
            c.Dict.ReplaceKey("/Next", first);
            first.ReplaceKey("/Prev", c.Dict);
            _root.ReplaceKey("/First", c.Dict);
        }

        _totalDescendants++;
        _root.ReplaceKey("/Count", Context.CreateInteger(_totalDescendants));
    }

    // Called by child nodes when they gain a descendant, so the only /Count we maintain at
    // this level is for the document root.
    internal void OnDescendantAdded()
    {
        _totalDescendants++;
        _root.ReplaceKey("/Count", Context.CreateInteger(_totalDescendants));
    }

    internal QPdfDict RootDict => _root;
}

/// <summary>
/// One node in the /Outlines tree. Maintains its own /First, /Last, /Next, /Prev, /Parent
/// pointers and updates ancestor /Count as descendants are added.
/// </summary>
public sealed class QPdfOutlineNode
{
    private readonly QPdfOutlineBuilder _builder;
    private readonly QPdfOutlineNode _parentNode; // null when child of root
    private readonly QPdfDict _dict;
    private QPdfOutlineNode _firstChild;
    private QPdfOutlineNode _lastChild;
    private int _descendantCount;

    private QPdfOutlineNode(QPdfOutlineBuilder builder, QPdfOutlineNode parentNode, QPdfDict dict)
    {
        _builder = builder;
        _parentNode = parentNode;
        _dict = dict;
    }

    public QPdfDict Dict => _dict;
    internal QPdfDoc OwningDoc => _builder.Doc;

    internal static QPdfOutlineNode CreateUnderRoot(QPdfOutlineBuilder builder, string title, int? pageIndex,
                                                    double? top)
    {
        // The title, /Parent and target are set before the node is linked into any chain, so a
        // node is complete by the time it becomes reachable.
        QPdfDict dict = builder.Context.CreateDict(true);
        dict.ReplaceKey("/Title", title);
        dict.ReplaceKey("/Parent", builder.RootDict);
        SetTarget(builder.Doc, dict, pageIndex, top);
        return new QPdfOutlineNode(builder, null, dict);
    }

    private static QPdfOutlineNode CreateUnderNode(QPdfOutlineBuilder builder, QPdfOutlineNode parentNode,
                                                   string title, int? pageIndex, double? top)
    {
        QPdfDict dict = builder.Context.CreateDict(true);
        dict.ReplaceKey("/Title", title);
        dict.ReplaceKey("/Parent", parentNode.Dict);
        SetTarget(builder.Doc, dict, pageIndex, top);
        return new QPdfOutlineNode(builder, parentNode, dict);
    }

    public QPdfOutlineNode AddChild(string title, int? pageIndex = null, double? top = null)
    {
        QPdfOutlineNode node = CreateUnderNode(_builder, this, title, pageIndex, top);
        AppendChildNode(node);
        return node;
    }

    internal void AttachExistingChild(QPdfOutlineNode node)
    {
        // /Parent is rewritten to this node before the item is linked, so an item moved from
        // elsewhere points at its new parent.
        node.Dict.ReplaceKey("/Parent", _dict);
        AppendChildNode(node);
    }

    private void AppendChildNode(QPdfOutlineNode c)
    {
        if (_firstChild == null)
        {
            _dict.ReplaceKey("/First", c.Dict);
        }
        else
        {
            c.Dict.ReplaceKey("/Prev", _lastChild.Dict);
            _lastChild.Dict.ReplaceKey("/Next", c.Dict);
        }

        _dict.ReplaceKey("/Last", c.Dict);

        if (_firstChild == null)
            _firstChild = c;

        _lastChild = c;
        _descendantCount++;
        // A positive /Count means the item shows as expanded in PDF readers, and every node that
        // gains children ends up with a positive value.
        _dict.ReplaceKey("/Count", _builder.Context.CreateInteger(_descendantCount));

        // Bubble the descendant count up through ancestors so each level's /Count stays accurate.
        if (_parentNode != null)
        {
            // Every ancestor up to the root gains 1 per added item. A node three levels down
            // therefore updates three node counts plus the root.
            _parentNode.IncrementAncestorCount();
        }
        else
        {
            _builder.OnDescendantAdded();
        }
    }

    private void IncrementAncestorCount()
    {
        _descendantCount++;
        _dict.ReplaceKey("/Count", _builder.Context.CreateInteger(_descendantCount));

        if (_parentNode != null)
        {
            _parentNode.IncrementAncestorCount();
        }
        else
        {
            _builder.OnDescendantAdded();
        }
    }

    public void SetTarget(int pageIndex, double? top = null)
    {
        SetTarget(_builder.Doc, _dict, pageIndex, top);
    }

    private static void SetTarget(QPdfDoc doc, QPdfDict dict, int? pageIndex, double? top)
    {
        // A null page index leaves the item without a /Dest. It still appears as a title-only
        // bookmark.
        if (pageIndex == null)
            return;

        // The page index refers to the document that owns the builder, not the source document.
        QPdfPage page = doc.GetPage(pageIndex.Value);
        dict.ReplaceKey("/Dest", QPdfDest.Xyz(doc.Context, page, top));
    }
}

/// <summary>
/// Walks an existing /Outlines tree (typically from a source PDF being copied into an output)
/// and produces equivalent nodes under a target node. Destinations are translated through
/// <paramref name="sourcePageIdToOutputPageIndex"/>; entries whose destination cannot be
/// remapped are dropped (and reported via <paramref name="droppedTitles"/>) along with their
/// children — readers tolerate missing bookmarks but a bookmark with a broken /Dest is worse
/// than no bookmark.
/// </summary>
public static partial class QPdfOutlineCopier
{
    public static void CopySourceOutlinesUnder(QPdfOutlineNode target, QPdfDoc source,
                                               IReadOnlyDictionary<QPdfObjectId, int> sourcePageIdToOutputPageIndex,
                                               List<string>? droppedTitles = null)
    {
        if (!source.Root.TryGetValue("/Outlines", out QPdfDict sourceOutlines))
            return;

        if (!sourceOutlines.TryGetValue("/First", out QPdfDict firstChild))
            return;

        // A single visited set is shared across the whole copy, so an item reachable through two
        // chains is copied only once.
        CopyChainInto(firstChild, target, source, sourcePageIdToOutputPageIndex, droppedTitles,
                      new HashSet<QPdfObjectId>());
    }

    private static void CopyChainInto(QPdfDict chainHead, QPdfOutlineNode parentNode, QPdfDoc source,
                                      IReadOnlyDictionary<QPdfObjectId, int> sourcePageIdToOutputPageIndex,
                                      List<string>? droppedTitles, HashSet<QPdfObjectId> visited)
    {
        QPdfDict current = chainHead;

        while (true)
        {
            // Each outline item is visited at most once, so /Next or /First links that point
            // back at an earlier item end the walk instead of repeating it.
            if (!visited.Add(current.GetId()))
                break;

            CopyOneItem(current, parentNode, source, sourcePageIdToOutputPageIndex, droppedTitles, visited);

            if (!current.TryGetValue("/Next", out QPdfDict next))
                break;

            current = next;
        }
    }

    private static void CopyOneItem(QPdfDict source, QPdfOutlineNode parentNodeInTarget, QPdfDoc doc,
                                    IReadOnlyDictionary<QPdfObjectId, int> sourcePageIdToOutputPageIndex,
                                    List<string>? droppedTitles, HashSet<QPdfObjectId> visited)
    {
        // An item without a /Title is still copied, using an empty title.
        string title = source.TryGetValue("/Title", out QPdfString titleValue) ? titleValue.Value : "";

        QPdfArray destArray = ResolveDestArray(source, doc);
        int? outputPageIndex = destArray != null ? ResolvePageIndexFromArray(destArray, sourcePageIdToOutputPageIndex) : null;

        // Items that have no resolvable destination at all (destArray is null) are kept as
        // title-only bookmarks. Only items whose destination resolves to an unmapped page are
        // pruned.
        if (destArray != null && outputPageIndex == null)
        {
            // The destination points at a page the caller filtered out (or an object we can't
            // map at all). Dropping the item but still recursing into children would just
            // surface the orphans, so prune the whole subtree.
            droppedTitles?.Add(title);
            return;
        }

        QPdfOutlineNode created = parentNodeInTarget.AddChild(title);

        if (destArray != null && outputPageIndex != null)
            ReplaceDestination(created, destArray, outputPageIndex.Value);

        // Children are copied only after the parent node exists, so their counts bubble up through
        // it.
        if (source.TryGetValue("/First", out QPdfDict childFirst))
            CopyChainInto(childFirst, created, doc, sourcePageIdToOutputPageIndex, droppedTitles, visited);
    }

    // Mirrors the spec's two destination forms — direct /Dest entry or /A with /S /GoTo — and
    // collapses both into a /D array we can rewrite. Anything we can't resolve here (URIs,
    // launch actions, named destinations we can't reach in the source's name trees) returns
    // null and gets handled by the caller.
    private static QPdfArray ResolveDestArray(QPdfDict item, QPdfDoc doc)
    {
        // An explicit null /Dest falls through to the /A check instead of ending resolution.
        if (item.TryGetValue("/Dest", out QPdfObject dest) && !(dest is QPdfNull))
            return NormaliseDest(dest, doc);

        if (item.TryGetValue("/A", out QPdfDict action))
        {
            if (!action.TryGetValue("/S", out QPdfName kind))
                return null;

            if (kind.Value != "/GoTo")
                return null;

            if (!action.TryGetValue("/D", out QPdfObject actionD))
                return null;

            return NormaliseDest(actionD, doc);
        }

        return null;
    }

    private static QPdfArray NormaliseDest(QPdfObject raw, QPdfDoc doc)
    {
        switch (raw)
        {
            case QPdfArray arr:
                return arr;
            case QPdfString nameStr: // PDF 1.1 string-named destination
                return LookupNamedDest(doc, nameStr.Value);
            case QPdfName name: // PDF 1.2 name-named destination
                // Name destinations drop the leading slash so that they match the string keys used
                // in name trees.
                return LookupNamedDest(doc, name.Value.TrimStart('/'));
            default:
                return null;
        }
    }

    // /Names/Dests (name tree) first, then /Dests (flat dictionary), where the key is tried
    // both without and with a leading slash.
    private static QPdfArray LookupNamedDest(QPdfDoc doc, string name)
    {
        QPdfDict root = doc.Root;

        if (root.TryGetValue("/Names", out QPdfDict names) && names.TryGetValue("/Dests", out QPdfDict destsTree))
        {
            QPdfArray found = UnwrapDestValue(FindInNameTree(destsTree, name, new HashSet<QPdfObjectId>()));
            if (found != null) return found;
        }

        if (root.TryGetValue("/Dests", out QPdfDict flat))
        {
            // The flat /Dests dict is tried first with the bare key and then with a slash, which
            // covers both key spellings.
            if (flat.TryGetValue(name, out QPdfObject direct))
            {
                QPdfArray found = UnwrapDestValue(direct);
                if (found != null) return found;
            }

            if (flat.TryGetValue("/" + name, out QPdfObject withSlash))
            {
                QPdfArray found = UnwrapDestValue(withSlash);
                if (found != null) return found;
            }
        }

        return null;
    }

    // The named-dest value may be either the dest array directly OR a dict wrapping it
    // under /D, so handle both shapes.
    private static QPdfArray UnwrapDestValue(QPdfObject value)
    {
        switch (value)
        {
            case QPdfArray arr:
                return arr;
            case QPdfDict wrapper when wrapper.TryGetValue("/D", out QPdfArray nested):
                return nested;
            default:
                return null;
        }
    }

    // Small leaf/kids walk of a name tree.
    private static QPdfObject FindInNameTree(QPdfDict node, string key, HashSet<QPdfObjectId> visited)
    {
        // The visited set stops the walk on a cycle among /Kids nodes, returning not-found instead
        // of recursing forever.
        if (!visited.Add(node.GetId()))
            return null;

        if (node.TryGetValue("/Names", out QPdfArray leafNames))
        {
            // Leaf /Names hold alternating key and value entries. A trailing unpaired element is
            // ignored, and keys that are not strings never match.
            for (int i = 0; i + 1 < leafNames.Length; i += 2)
            {
                if (leafNames[i] is QPdfString s && s.Value == key)
                    return leafNames[i + 1];
            }

            // A node with /Names is treated as a leaf, and any /Kids it also holds are not
            // searched.
            return null;
        }

        if (node.TryGetValue("/Kids", out QPdfArray kids))
        {
            foreach (QPdfObject kid in kids.Items)
            {
                if (kid is QPdfDict kidDict)
                {
                    QPdfObject result = FindInNameTree(kidDict, key, visited);
                    if (result != null) return result;
                }
            }
        }

        return null;
    }

    // The destination's first element points at the source document's page object, so its
    // QPdfObjectId identifies which source page the destination is on.
    private static int? ResolvePageIndexFromArray(QPdfArray array, IReadOnlyDictionary<QPdfObjectId, int> sourcePageIdToOutputPageIndex)
    {
        if (array.Length == 0)
            return null;

        // Destinations whose first element is a page number rather than a page dict cannot be
        // mapped and resolve to null.
        if (!(array[0] is QPdfDict pageRef))
            return null;

        return !sourcePageIdToOutputPageIndex.TryGetValue(pageRef.GetId(), out int idx)
                   ? null
                   : idx;
    }

    // Keep the destination kind and any decimal args (top, left, zoom, fit limits) the source
    // dest specified, but rebind it to the new page. This means the copied bookmark points
    // at the same visual position in the new document.
    private static void ReplaceDestination(QPdfOutlineNode created, QPdfArray sourceArray, int outputPageIndex)
    {
        QPdfDoc doc = created.OwningDoc;
        QPdfContext context = doc.Context;
        QPdfPage page = doc.GetPage(outputPageIndex);

        QPdfArray newDest = context.CreateArray();
        // Only element 0 is rebound to the output page. For example, [srcPage /XYZ 0 792 null]
        // becomes [outPage /XYZ 0 792 null].
        newDest.Add(page.GetHandle());

        for (int i = 1; i < sourceArray.Length; i++)
            newDest.Add(CloneScalarArg(context, sourceArray[i]));

        created.Dict.ReplaceKey("/Dest", newDest);
    }

    // Dest args are recreated as fresh values in the target context so no source-document
    // objects end up in the output; anything that isn't a name or number becomes null.
    private static QPdfObject CloneScalarArg(QPdfContext context, QPdfObject v)
    {
        switch (v)
        {
            case QPdfName name:
                return context.CreateName(name.Value);

            case QPdfInteger i:
                return context.CreateInteger(i.Value);

            case QPdfReal r:
                // Reals are recreated from their double value, which may change their textual form
                // in the output.
                return context.CreateReal(r.AsDouble());

            case QPdfNull:
                return context.Null();

            default:
                return context.Null();
        }
    }
}
