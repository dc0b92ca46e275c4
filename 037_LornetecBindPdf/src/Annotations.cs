using System.Collections;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Annotation-level removal: annotations, AcroForm fields, and structural links (<c>/Popup</c>, <c>/Parent</c>, <c>/IRT</c>).
/// Operates exclusively on the indirect dictionaries the page walk already enumerates.
///
/// Everything here removes, nothing is added. A matched annotation is dropped from its page; a matched widget takes
/// its whole field tree with it, and the field loses its AcroForm entry; a <c>/Popup</c> of a removed annotation is
/// removed too, and a <c>/Parent</c> or <c>/IRT</c> edge pointing into the removed set removes the referencing
/// object as well. Structure-tree references to removed objects are shed afterwards.
/// </summary>
internal static class Annotations
{
    /// <summary>Remove these matched annotations and form fields from the document.</summary>
    public static IReadOnlyList<RemovedItem> Remove(QPdfDoc doc, IEnumerable<QPdfDict> targets)
    {
        // Direct targets have no id and cannot be matched, so they are ignored. Duplicate targets
        // collapse into one id.
        var removed = targets.Where(a => a.IsIndirect()).Select(a => a.GetId()).ToHashSet();
        if (removed.Count == 0) {
            return Array.Empty<RemovedItem>();
        }

        var pages = doc.EnumeratePages().ToList();
        // Page numbers are 1-based. Only indirect annotations take part in the closure.
        var annotations = pages.SelectMany((p, i) => (p.Annots?.Items ?? []).OfType<QPdfDict>()
            .Where(a => a.IsIndirect()).Select(a => (Page: i + 1, Annot: a))).ToList();

        // Close the removed set: popups follow their targets' fate, a removed widget takes every widget of its field
        // tree along, and annotations whose parent or in-reply-to target is removed go as well.
        List<(QPdfDict Field, int Page)> fields = [];
        HashSet<QPdfObjectId> fieldIds = [];
        // The closure repeats until a full pass adds nothing. A removal found late in the list can
        // make an earlier entry's /Popup, widgets or /Parent and /IRT referrers removable, and
        // those are only seen on the next pass. It ends because the set only grows.
        var grown = true;
        while (grown) {
            grown = false;
            foreach (var (page, annot) in annotations) {
                var id = annot.GetId();
                if (removed.Contains(id)) {
                    var popup = annot.GetValueOrDefault<QPdfDict>("/Popup");
                    if (popup?.IsIndirect() == true) {
                        grown |= removed.Add(popup.GetId());
                    }
                    if (annot.GetValueOrDefault<QPdfName>("/Subtype")?.Value == "/Widget") {
                        var fieldRoot = FieldRootOf(annot);
                        // Each field root is expanded and reported once. Its page is that of the
                        // first removed widget met in page order.
                        if (fieldIds.Add(fieldRoot.GetId())) {
                            fields.Add((fieldRoot, page));
                            foreach (QPdfObjectId widget in WidgetsOf(fieldRoot)) {
                                grown |= removed.Add(widget);
                            }
                        }
                    }
                }
                else if (RefsInto(annot, "/Parent", removed) || RefsInto(annot, "/IRT", removed)) {
                    grown |= removed.Add(id);
                }
            }
        }

        // Drop annotations from every page.
        var entries = new List<RemovedItem>();
        for (var p = 0; p < pages.Count; p++) {
            var arr = pages[p].Annots;
            if (arr == null) {
                continue;
            }
            QPdfArray kept = doc.CreateArray();
            var count = 0;
            foreach (var item in arr.Items) {
                // Direct dictionaries have no id, so they are always kept.
                if (item is QPdfDict { } d && d.IsIndirect() && removed.Contains(d.GetId())) {
                    count++;
                    entries.Add(new RemovedItem(p + 1, RemovedKind.Annotation, d.GetValueOrDefault<QPdfName>("/Subtype")?.Value));
                }
                else {
                    kept.Add(item);
                }
            }
            // A page with no match keeps its original /Annots array untouched.
            if (count == 0) {
                continue;
            }
            // An emptied /Annots is dropped instead of being left as [].
            if (kept.Length == 0) {
                pages[p].RemoveAnnotsArray();
            }
            else {
                pages[p].GetHandle().ReplaceKey("/Annots", kept);
            }
        }

        // Drop the removed field roots from /Fields and every object of their trees from /CO.
        var acroForm = doc.Root.GetValueOrDefault<QPdfDict>("/AcroForm");
        if (acroForm != null) {
            var formObjects = fields.SelectMany(f => FieldTreeObjects(f.Field)).ToHashSet();
            CleanArray(acroForm.GetValueOrDefault<QPdfArray>("/Fields"), fieldIds);
            CleanArray(acroForm.GetValueOrDefault<QPdfArray>("/CO"), formObjects);
        }

        Unreference(doc, removed);
        // Field entries follow all annotation entries, one for each field root.
        entries.AddRange(fields.Select(f => new RemovedItem(
            f.Page,
            RemovedKind.FormField,
            f.Field.GetInheritedOrDefault<QPdfName>("/FT")?.Value)));
        return entries;
    }

    /// <summary>
    /// Remove one page's entire annotation layer. Widgets whose field tree also has a widget on another page keep
    /// their field: they are only unlinked from their parent's <c>/Kids</c>, and the <c>/V</c> and <c>/DV</c> values
    /// are cleared on the widget and its ancestors. Everything else goes through <see cref="Remove"/>, and the page's
    /// <c>/Annots</c> array is removed.
    /// </summary>
    public static IReadOnlyList<RemovedItem> RemovePage(QPdfDoc doc, int page)
    {
        var pages = doc.EnumeratePages().ToList();
        // The page number is 1-based. An out-of-range value throws from the list indexer.
        QPdfPage target = pages[page - 1];
        var widgets = (target.Annots?.Items ?? []).OfType<QPdfDict>().Where(a => a.IsIndirect()).ToList();
        var anchors = pages.Where((_, i) => i != page - 1).SelectMany(p => p.Annots?.Items.OfType<QPdfDict>() ?? [])
            .Where(a => a.IsIndirect()).Select(a => a.GetId()).ToHashSet();

        var shared = widgets.Where(w => w.GetValueOrDefault<QPdfName>("/Subtype")?.Value == "/Widget"
            && WidgetsOf(FieldRootOf(w)).Any(anchors.Contains)).ToList();
        // Only the non-shared annotations go through the closure. A shared widget's field tree
        // reaches other pages and must survive.
        var result = Remove(doc, widgets.Except(shared)).ToList();
        foreach (QPdfDict widget in shared) {
            // Only the widget's direct parent has its /Kids cleaned.
            var kids = widget.GetValueOrDefault<QPdfDict>("/Parent")?.GetValueOrDefault<QPdfArray>("/Kids");
            if (kids != null) {
                CleanArray(kids, [widget.GetId()]);
            }
            var hops = 0;
            // The 64-hop cap stops a /Parent cycle from looping forever.
            for (QPdfDict? node = widget; node != null && hops < 64; hops++, node = node.GetValueOrDefault<QPdfDict>("/Parent")) {
                node.RemoveKey("/V");
                node.RemoveKey("/DV");
            }
            result.Add(new RemovedItem(page, RemovedKind.Annotation, "/Widget"));
        }
        // Shared widgets never reached Remove, so their structure links are shed here.
        Unreference(doc, [.. shared.Select(w => w.GetId())]);
        // This drops the whole array, including direct annotations and the unlinked shared
        // widgets.
        target.RemoveAnnotsArray();
        return result;
    }

    /// <summary>Drop every indirect array element whose id is in <paramref name="removed"/>.</summary>
    private static void CleanArray(QPdfArray? array, HashSet<QPdfObjectId> removed)
    {
        // Walking backwards keeps RemoveAt from shifting indices not yet visited. A null array
        // gives a length of 0 and nothing happens.
        for (var i = (array?.Length ?? 0) - 1; i >= 0; i--) {
            if (array![i].IsIndirect() && removed.Contains(array[i].GetId())) {
                array.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Shed the references the structure tree holds to the removed objects: every <c>/Obj</c> link to one of them
    /// is dropped, and the <c>/ParentTree</c> entries of their <c>/StructParent</c> keys are cleared.
    /// </summary>
    public static void Unreference(QPdfDoc doc, IReadOnlyCollection<QPdfObjectId> annotations)
    {
        if (annotations.Count == 0 || doc.Root.GetValueOrDefault<QPdfDict>("/StructTreeRoot") is not { } root) {
            return;
        }
        var removed = annotations.ToHashSet();
        var retracted = new HashSet<int>();
        var seen = new HashSet<QPdfObjectId>();
        // A missing /K becomes an empty array, so the walk ends at once.
        var work = new Stack<QPdfObject>([root.GetValueOrDefault<QPdfObject>("/K") ?? doc.CreateArray()]);
        while (work.Count > 0) {
            var item = work.Pop();
            // Only indirect objects can form cycles, so only they are tracked.
            if (item.IsIndirect() && !seen.Add(item.GetId())) {
                continue;
            }
            if (item is QPdfArray array) {
                foreach (var child in array.Items) {
                    work.Push(child);
                }
                continue;
            }
            if (item is not QPdfDict element) {
                continue;
            }
            var obj = element.GetValueOrDefault<QPdfDict>("/Obj");
            if (obj != null && obj.IsIndirect() && removed.Contains(obj.GetId())) {
                if (obj.GetValueOrDefault<QPdfInteger>("/StructParent") is { } structParent) {
                    retracted.Add(structParent.Value);
                }
                element.RemoveKey("/Obj");
            }
            if (element.GetValueOrDefault<QPdfObject>("/K") is { } kids) {
                work.Push(kids);
            }
        }
        // Removed objects with a /StructParent but no /Obj link still have their parent-tree slot
        // cleared.
        foreach (var annot in removed.Select(id => doc.GetObject(id.Id, id.Generation)).OfType<QPdfDict>()) {
            if (annot.GetValueOrDefault<QPdfInteger>("/StructParent") is { } structParent) {
                retracted.Add(structParent.Value);
            }
        }
        if (root.GetValueOrDefault<QPdfDict>("/ParentTree") is { } tree) {
            ScrubTree(doc, tree, retracted, 0);
        }
    }

    /// <summary>Prune <paramref name="retracted"/> entries from a /Nums number tree, recursively. Slots are set to null
    /// so the retained keys' slot positions stay untouched.</summary>
    private static void ScrubTree(QPdfDoc doc, QPdfDict node, HashSet<int> retracted, int depth)
    {
        // The depth cap bounds recursion through cyclic /Kids.
        if (depth > 32) {
            return;
        }
        QPdfArray? nums = node.GetValueOrDefault<QPdfArray>("/Nums");
        if (nums != null) {
            // The i + 1 bound skips a trailing key that has no value.
            for (var i = 0; i + 1 < nums.Length; i += 2) {
                if (nums[i] is QPdfInteger key && retracted.Contains(key.Value)) {
                    // The value becomes null and the pair stays in place. With [3 x 4 y],
                    // retracting 3 gives [3 null 4 y].
                    nums.SetItem(i + 1, doc.Null());
                }
            }
        }
        foreach (var kid in node.GetValueOrDefault<QPdfArray>("/Kids")?.Items.OfType<QPdfDict>() ?? System.Linq.Enumerable.Empty<QPdfDict>()) {
            ScrubTree(doc, kid, retracted, depth + 1);
        }
    }

    /// <summary>Every indirect object of the field tree below <paramref name="start"/>, the start included.</summary>
    private static IEnumerable<QPdfObjectId> FieldTreeObjects(QPdfDict start)
    {
        var seen = new HashSet<QPdfObjectId>();
        var work = new Stack<QPdfDict>([start]);
        while (work.Count > 0) {
            var node = work.Pop();
            // Direct nodes are skipped along with their subtrees, because /CO and /Fields can only
            // match ids.
            if (!node.IsIndirect() || !seen.Add(node.GetId())) {
                continue;
            }
            yield return node.GetId();
            foreach (QPdfDict child in node.GetValueOrDefault<QPdfArray>("/Kids")?.Items.OfType<QPdfDict>() ?? System.Linq.Enumerable.Empty<QPdfDict>()) {
                work.Push(child);
            }
        }
    }

    private static bool RefsInto(QPdfDict annot, string key, HashSet<QPdfObjectId> removed)
    {
        QPdfDict? target = annot.GetValueOrDefault<QPdfDict>(key);
        return target != null && target.IsIndirect() && removed.Contains(target.GetId());
    }

    /// <summary>The root field of a widget's /Parent chain (or the widget itself when it has none).</summary>
    private static QPdfDict FieldRootOf(QPdfDict annot)
    {
        QPdfDict node = annot;
        HashSet<QPdfObjectId> seen = [];
        while (node.GetValueOrDefault<QPdfDict>("/Parent") is { } parent
            && (!parent.IsIndirect() || seen.Add(parent.GetId()))) {
            node = parent;
        }
        return node;
    }

    /// <summary>Every indirect widget in the field tree below a field, the field itself included when it is a widget.</summary>
    private static IEnumerable<QPdfObjectId> WidgetsOf(QPdfDict field)
    {
        var seen = new HashSet<QPdfObjectId>();
        var work = new Stack<QPdfDict>([field]);
        while (work.Count > 0) {
            var node = work.Pop();
            // Direct nodes are still descended, since their kids may be indirect widgets.
            if (node.IsIndirect() && !seen.Add(node.GetId())) {
                continue;
            }
            if (node.IsIndirect() && node.GetValueOrDefault<QPdfName>("/Subtype")?.Value == "/Widget") {
                yield return node.GetId();
            }
            foreach (QPdfDict child in node.GetValueOrDefault<QPdfArray>("/Kids")?.Items.OfType<QPdfDict>() ?? System.Linq.Enumerable.Empty<QPdfDict>()) {
                work.Push(child);
            }
        }
    }

    /// <summary>The annotation's /Rect, or null when it is missing or not four numbers long.</summary>
    public static QPdfRect? RectOf(QPdfDict annot)
    {
        var rect = annot.GetValueOrDefault<QPdfArray>("/Rect");
        if (rect == null || rect.Length != 4) {
            return null;
        }
        return QPdfRect.FromArray(rect);
    }
}
