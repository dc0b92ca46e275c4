using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Bind.Pdf;

// Removal of one named destination from the document.
//
// The name tree is a structure of /Kids nodes and /Names leaves (PDF 32000-1
// 7.9.6). Each leaf is a flat array of alternating (string key, destination value)
// pairs. Every leaf of the tree is read, and on removal the tree is replaced by a
// single leaf holding all remaining entries. The older catalog /Dests dictionary is
// handled as well.
internal static class NamedDestinationTree
{
    public static bool Remove(QPdfDoc doc, string name) => Resolve(doc, name, true);

    public static bool Exists(QPdfDoc doc, string name) => Resolve(doc, name, false);

    // When `remove` is false this only reports whether the name is present - the
    // two calls share one tree walk rather than carrying a parallel predicate.
    private static bool Resolve(QPdfDoc doc, string name, bool remove)
    {
        bool found = false;

        if (doc.Root.GetValueOrDefault<QPdfDict>("/Names") is QPdfDict names &&
            names.GetValueOrDefault<QPdfDict>("/Dests") is QPdfDict tree)
        {
            List<(QPdfString Key, QPdfObject Value)> entries = [];
            WalkLeaves(tree, entries, new HashSet<QPdfObjectId>());
            // Every entry with this key counts. The filter below drops all of them, duplicates
            // included.
            found = entries.Any(e => e.Key.Value == name);

            if (found && remove)
            {
                // The rebuilt tree is one flat leaf with no /Kids or /Limits. Its entries keep
                // walk order, with a node's own entries before those of its kids.
                QPdfArray leaf = doc.CreateArray();
                foreach ((QPdfString key, QPdfObject value) in entries.Where(e => e.Key.Value != name))
                {
                    leaf.Add(key);
                    leaf.Add(value);
                }

                QPdfDict rebuilt = doc.CreateDict();
                rebuilt.ReplaceKey("/Names", leaf);
                names.ReplaceKey("/Dests", rebuilt);
            }
        }

        // Both the tree and the flat dictionary are checked, so a name present in both is removed
        // from both.
        if (doc.Root.GetValueOrDefault<QPdfDict>("/Dests") is QPdfDict flat &&
            flat.HasKey("/" + name))
        {
            if (remove)
                flat.RemoveKey("/" + name);
            found = true;
        }

        // Routes are cleaned only after an entry was actually removed. Exists never edits the
        // file.
        if (found && remove)
            CleanReferences(doc, name);
        return found;
    }

    // Every entry of the tree under `node`, in sequence. The visited set guards against
    // a cyclic /Kids reference.
    private static void WalkLeaves(QPdfDict node, List<(QPdfString, QPdfObject)> entries, HashSet<QPdfObjectId> visited)
    {
        // Only indirect nodes can close a cycle, so direct nodes are neither tracked nor counted.
        if (node.IsIndirect() && !visited.Add(node.GetId()))
            return;

        // Bounds the walk on a hostile file. 10,000 nodes is far above what a real
        // name tree needs.
        if (visited.Count > 10_000)
            return;

        if (node.GetValueOrDefault<QPdfArray>("/Names") is QPdfArray leaf)
        {
            // A trailing key without a value is ignored. A non-string key is skipped along with
            // its value.
            for (int i = 0; i + 1 < leaf.Length; i += 2)
            {
                if (leaf[i] is QPdfString key)
                    entries.Add((key, leaf[i + 1]));
            }
        }

        if (node.GetValueOrDefault<QPdfArray>("/Kids") is QPdfArray kids)
        {
            foreach (QPdfDict kid in kids.Items.OfType<QPdfDict>())
                WalkLeaves(kid, entries, visited);
        }
    }

    // Drops the remaining routes to the destination. Its entry is gone already, so each
    // route - a page's /Annots link, an outline item, the catalog OpenAction - would
    // otherwise point at a name the file no longer defines. An action whose /D names
    // the destination is removed whole.
    private static void CleanReferences(QPdfDoc doc, string name)
    {
        foreach (QPdfPage page in doc.EnumeratePages())
            foreach (QPdfDict annot in page.Annots?.Items.OfType<QPdfDict>() ?? Enumerable.Empty<QPdfDict>())
                DropRoutes(annot, name);

        var seen = new HashSet<QPdfObjectId>();
        Stack<QPdfDict> outline = [];
        if (doc.Root.GetValueOrDefault<QPdfDict>("/Outlines")?.GetValueOrDefault<QPdfDict>("/First") is QPdfDict first)
            outline.Push(first);

        while (outline.Count > 0)
        {
            QPdfDict item = outline.Pop();
            // This guards against /First or /Next chains that loop back.
            if (item.IsIndirect() && !seen.Add(item.GetId()))
                continue;

            DropRoutes(item, name);
            if (item.GetValueOrDefault<QPdfDict>("/First") is QPdfDict child)
                outline.Push(child);
            if (item.GetValueOrDefault<QPdfDict>("/Next") is QPdfDict next)
                outline.Push(next);
        }

        // Only an OpenAction given as a dictionary with /D is checked here.
        if (doc.Root.GetValueOrDefault<QPdfDict>("/OpenAction") is QPdfDict open &&
            PointsToName(open.GetValueOrDefault<QPdfObject>("/D"), name))
        {
            doc.Root.RemoveKey("/OpenAction");
        }
    }

    private static bool PointsToName(QPdfObject? dest, string name)
    {
        return dest switch
        {
            QPdfString s => s.Value == name,
            QPdfName n => n.Value == "/" + name,
            _ => false,
        };
    }

    private static void DropRoutes(QPdfDict holder, string name)
    {
        if (PointsToName(holder.GetValueOrDefault<QPdfObject>("/Dest"), name))
            holder.RemoveKey("/Dest");

        // Any action whose /D names the destination goes, whatever its type. One holder can lose
        // both /Dest and /A.
        if (holder.GetValueOrDefault<QPdfDict>("/A") is QPdfDict action &&
            PointsToName(action.GetValueOrDefault<QPdfObject>("/D"), name))
        {
            holder.RemoveKey("/A");
        }
    }
}
