/*
 * Locates outline items by a chain of titles and removes an item from the catalog outline tree.
 * Find walks child lists from the /Outlines root through Siblings. Remove repairs the sibling and
 * parent links, then Recount rewrites /Count across the whole tree, which relies on those links
 * already being updated.
 */
using Lornetec.PDF.Qpdf;

namespace Lornetec.Bind.Pdf;

/// <summary>Catalog outline tree, addressed by a path of exact /Title matches.</summary>
static internal class Outlines
{
    public static QPdfDict? Find(QPdfDoc doc, IReadOnlyList<string> path)
    {
        var items = doc.Root.GetValueOrDefault<QPdfDict>("/Outlines");

        foreach (var title in path)
        {
            // Each step takes the first child whose title matches exactly, so duplicate titles
            // resolve to the earliest sibling.
            items = items is not null
                ? Siblings(items).FirstOrDefault(c => c.GetValueOrDefault<QPdfString>("/Title")?.Value == title)
                : null;

            if (items is null)
                return null;
        }

        // An empty path returns null rather than the outline root.
        return path.Count > 0 ? items : null;
    }

    /// <summary>
    /// Unlink one item by Parent/Prev/Next and repair /Count.
    /// </summary>
    public static void Remove(QPdfDoc doc, QPdfDict item)
    {
        var parent = item.GetValueOrDefault<QPdfDict>("/Parent");
        var prev = item.GetValueOrDefault<QPdfDict>("/Prev");
        var next = item.GetValueOrDefault<QPdfDict>("/Next");

        // A missing neighbour removes the key instead of writing a null, so the neighbours become
        // the new ends of the chain.
        if (prev is not null) Relink(prev, "/Next", next);
        if (next is not null) Relink(next, "/Prev", prev);

        // The removed item's own /Parent, /Prev and /Next stay as they were.
        if (parent is not null)
        {
            if (Same(parent.GetValueOrDefault<QPdfDict>("/First"), item)) Relink(parent, "/First", next);
            if (Same(parent.GetValueOrDefault<QPdfDict>("/Last"), item))  Relink(parent, "/Last", prev);
        }

        if (doc.Root.GetValueOrDefault<QPdfDict>("/Outlines") is { } root)
            Recount(doc, root, true, new HashSet<QPdfObjectId>());
    }

    /// <summary>
    /// Direct dictionaries never compare equal here, so parent ends are updated only for indirect
    /// items.
    /// </summary>
    static bool Same(QPdfDict? a, QPdfDict b) =>
        a is not null && a.IsIndirect() && b.IsIndirect() && a.GetId() == b.GetId();

    static void Relink(QPdfDict node, string key, QPdfDict? target)
    {
        if (target is null)
            node.RemoveKey(key);
        else
            node.ReplaceKey(key, target);
    }

    /// <summary>
    /// Children of a node by /First and /Next; stops at an indirect item already visited.
    /// </summary>
    static IEnumerable<QPdfDict> Siblings(QPdfDict node)
    {
        var seen = new HashSet<QPdfObjectId>();

        // The visited set is local to one sibling list and tracks only indirect children.
        for (var child = node.GetValueOrDefault<QPdfDict>("/First");
             child is not null && (!child.IsIndirect() || seen.Add(child.GetId()));
             child = child.GetValueOrDefault<QPdfDict>("/Next"))
        {
            yield return child;
        }
    }

    /// <summary>Recompute /Count bottom-up; drop the key on leaves.</summary>
    static int Recount(QPdfDoc doc, QPdfDict node, bool root, HashSet<QPdfObjectId> seen)
    {
        // A node reached twice contributes nothing, which stops cycles across the whole recount.
        if (node.IsIndirect() && !seen.Add(node.GetId()))
            return 0;

        var visible = 0;

        foreach (var child in Siblings(node))
        {
            var below = Recount(doc, child, false, seen);

            // A child's descendants count only when its freshly rewritten /Count is positive, e.g.
            // two leaves plus an open child with two leaf children give 4, or 2 when that child is
            // closed.
            visible += 1 + (child.GetValueOrDefault<QPdfInteger>("/Count")?.Value > 0 ? below : 0);
        }

        // The root is always written positive; other nodes keep their open or closed sign, and a
        // node with no /Count before becomes open.
        if (visible == 0)
            node.RemoveKey("/Count");
        else
            node.ReplaceKey("/Count", doc.CreateInteger(root || node.GetValueOrDefault<QPdfInteger>("/Count")?.Value is null or > 0 ? visible : -visible));

        return visible;
    }
}
