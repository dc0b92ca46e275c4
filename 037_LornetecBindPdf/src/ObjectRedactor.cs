/*
 * Resolves each object redaction mark against a QPDF document once, in the constructor, and later
 * applies it. Found targets go into a list paired with the dictionary they map to. Targets that
 * are not found go into Missing as unsafe outcomes. Apply then removes or scrubs each resolved
 * target and returns what it touched, so it depends on resolution having already run. The helpers
 * walk AcroForm field trees, page annotation arrays, the page-label number tree and the XMP
 * packet, using sets of object ids or a depth cap to avoid revisiting nodes.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Executes object-level redactions against a QPDF document model: each resolved
/// <see cref="ObjectRedaction"/> is either removed or value-scrubbed in the model. Supported targets:
/// <c>ObjectRef.Field</c>, <c>ObjectRef.Annotation</c>, <c>ObjectRef.OutlineItem</c>,
/// <c>ObjectRef.NamedDestination</c>, <c>ObjectRef.PageLabel</c>, <c>ObjectRef.InfoKey</c>,
/// <c>ObjectRef.XmpProperty</c>. Targets that cannot be found are reported in <see cref="Missing"/>.
/// </summary>
internal sealed class ObjectRedactor
{
    /// <summary>
    /// Entries stripped from a visible annotation and its popup, dropping its text, rich text,
    /// appearance, title and subject.
    /// </summary>
    private static readonly string[] VisibleAnnotationEntries = { "/Contents", "/RC", "/AP", "/AS", "/T", "/Subj" };

    private readonly QPdfDoc doc;
    /// <summary>
    /// A Field mark can add several pairs, one per matching field dictionary. Named destinations,
    /// Info keys and XMP properties store null! here because Apply handles them by name.
    /// </summary>
    private readonly List<(ObjectRedaction Entry, QPdfDict Dict)> resolved = new();
    /// <summary>
    /// Page 0 is used for outcomes that are not tied to a page.
    /// </summary>
    private readonly List<PageOutcome.Unsafe> missing = new();

    public List<PageOutcome.Unsafe> Missing => missing;

    public ObjectRedactor(QPdfDoc doc, IReadOnlyList<ObjectRedaction> marks)
    {
        this.doc = doc;
        foreach (var entry in marks)
        {
            switch (entry.Target)
            {
                case ObjectRef.Field f:
                    // Each field with the full name is resolved; continue skips the generic
                    // missing report below.
                    var fields = FindFields(f.FullName);
                    resolved.AddRange(fields.Select(d => (entry, d)));
                    if (fields.Count == 0) missing.Add(new PageOutcome.Unsafe(0, "objectTargetMissing", "Field"));
                    continue;
                // When a guard fails, control falls out of the switch to the missing report after
                // it; so does any target type not listed here.
                case ObjectRef.Annotation a when Annotation(doc, a) is { } dict:
                    resolved.Add((entry, dict)); continue;
                case ObjectRef.OutlineItem o when Outlines.Find(doc, o.Path) is { } dict:
                    resolved.Add((entry, dict)); continue;
                case ObjectRef.PageLabel pl when PageLabelDict(pl.Page) is { } dict:
                    resolved.Add((entry, dict)); continue;
                case ObjectRef.NamedDestination nd when NamedDestinationTree.Exists(doc, nd.Name):
                    resolved.Add((entry, null!)); continue;
                case ObjectRef.InfoKey k when doc.Info?.HasKey(InfoKey(k.Key)) == true:
                    resolved.Add((entry, null!)); continue;
                // A dry run only checks that the property is present and leaves the stream
                // unchanged.
                case ObjectRef.XmpProperty x when XmpScrub(x.Path, dry: true):
                    resolved.Add((entry, null!)); continue;
            }
            // Only Annotation targets carry a page into the outcome; the reason is the target's
            // type name.
            missing.Add(new PageOutcome.Unsafe((entry.Target as ObjectRef.Annotation)?.Page ?? 0,
                "objectTargetMissing", entry.Target.GetType().Name));
        }
    }

    private static QPdfDict? Annotation(QPdfDoc doc, ObjectRef.Annotation a)
    {
        // Page is 1-based and Index 0-based. Null results from an out-of-range page or index, a
        // page without an /Annots array, or a non-dictionary entry.
        if (a.Page < 1 || a.Page > doc.PageCount || doc.GetPage(a.Page - 1).Annots is not { } annots ||
            a.Index < 0 || a.Index >= annots.Length) return null;
        return annots[a.Index] as QPdfDict;
    }

    /// <summary>Applies every resolved entry to the model; returns what was affected.</summary>
    public IReadOnlyList<RemovedItem> Apply()
    {
        var items = new List<RemovedItem>();
        foreach (var (entry, dict) in resolved)
        {
            // Any action other than Remove means scrub. NamedDestination, PageLabel, InfoKey and
            // XmpProperty targets ignore this flag and always remove.
            var remove = entry.Action == ObjectAction.Remove;
            switch (entry.Target)
            {
                case ObjectRef.Annotation a:
                    if (remove) items.AddRange(Annotations.Remove(doc, [dict]));
                    else if (dict.GetValueOrDefault<QPdfName>("/Subtype")?.Value == "/Widget")
                    {
                        // Scrubbing goes through Leaf, so a widget without /T has its parent field
                        // scrubbed, which then recurses into that field's kids.
                        Formfield(Leaf(dict));
                        items.Add(new RemovedItem(a.Page, RemovedKind.FormField, "value"));
                    }
                    else { VisibleAnnotation(dict); items.Add(new RemovedItem(a.Page, RemovedKind.Annotation, "value")); }
                    continue;
                case ObjectRef.Field:
                    // Removal passes only the widget dictionaries under the field to
                    // Annotations.Remove.
                    if (remove) items.AddRange(Annotations.Remove(doc, Descendants(dict)));
                    else
                    {
                        Formfield(dict);
                        items.Add(new RemovedItem(0, RemovedKind.FormField, "value"));
                    }
                    continue;
                case ObjectRef.OutlineItem:
                    if (remove) Outlines.Remove(doc, dict);
                    // The title is scrubbed in place, the item kept.
                    else dict.ReplaceKey("/Title", doc.CreateString(""));
                    // One Outline item is recorded whether the item was removed or only had its
                    // title blanked.
                    items.Add(new RemovedItem(0, RemovedKind.Outline, null)); continue;
                case ObjectRef.NamedDestination nd:
                    NamedDestinationTree.Remove(doc, nd.Name);
                    items.Add(new RemovedItem(0, RemovedKind.NamedDestination, null)); continue;
                case ObjectRef.PageLabel pl:
                    // The label dictionary governs every page from its start up to the next label
                    // start, so dropping /P clears the prefix for that whole range.
                    dict.RemoveKey("/P");
                    items.Add(new RemovedItem(pl.Page, RemovedKind.PageLabel, null)); continue;
                case ObjectRef.InfoKey k:
                    // Info was non-null with this key at resolution time, so it is dereferenced
                    // without a check.
                    doc.Info.RemoveKey(InfoKey(k.Key));
                    items.Add(new RemovedItem(0, RemovedKind.Metadata, "/Info " + InfoKey(k.Key))); continue;
                case ObjectRef.XmpProperty x:
                    XmpScrub(x.Path, dry: false);
                    items.Add(new RemovedItem(0, RemovedKind.Metadata, "XMP " + x.Path)); continue;
            }
        }
        return items;
    }

    /// <summary>
    /// "Author" becomes "/Author"; "/Author" is returned as is.
    /// </summary>
    private static string InfoKey(string key) => key.StartsWith('/') ? key : "/" + key;

    private static void VisibleAnnotation(QPdfDict dict)
    {
        // OfType drops the null returned when there is no /Popup, so only existing dictionaries
        // are scrubbed.
        foreach (var subDict in new[] { dict, dict.GetValueOrDefault<QPdfDict>("/Popup") }.OfType<QPdfDict>())
            foreach (var entry in VisibleAnnotationEntries)
                subDict.RemoveKey(entry);
        // Link annotations also lose their action, destination and URI-action entries, so the link
        // no longer leads anywhere.
        if (dict.GetValueOrDefault<QPdfName>("/Subtype")?.Value == "/Link")
            foreach (var entry in new[] { "/A", "/Dest", "/PA" })
                dict.RemoveKey(entry);
    }

    /// <summary>
    /// A widget with no /T and a /Parent dictionary is a kid of a field, so the parent is returned;
    /// otherwise the dictionary itself is.
    /// </summary>
    private static QPdfDict Leaf(QPdfDict dict) =>
        !dict.HasKey("/T") && dict.GetValueOrDefault<QPdfDict>("/Parent") is { } parent ? parent : dict;

    /// <summary>The field dictionaries whose fully qualified name is <paramref name="p"/>.</summary>
    private List<QPdfDict> FindFields(string p)
    {
        // Null when there is no /AcroForm or no /Fields array, in which case nothing is found.
        var acroform = doc.Root.GetValueOrDefault<QPdfDict>("/AcroForm")?.GetValueOrDefault<QPdfArray>("/Fields");
        var seen = new HashSet<QPdfObjectId>();
        var results = new List<QPdfDict>();
        if (acroform is not null) Walk(acroform.Items, "");
        return results;

        void Walk(IEnumerable<QPdfObject> nodes, string prefix)
        {
            foreach (var dict in nodes.OfType<QPdfDict>())
            {
                // Indirect dictionaries already seen are skipped, which stops shared or cyclic
                // /Kids from being walked twice.
                if (dict.IsIndirect() && !seen.Add(dict.GetId())) continue;
                var name = dict.GetValueOrDefault<QPdfString>("/T")?.Value;
                // Nodes without /T add no name segment. For example, prefix "a" and name "b" give
                // "a.b", and a top-level "a" gives "a".
                var full = name is null ? prefix : prefix.Length == 0 ? name : prefix + "." + name;
                // A match ends the descent, so fields nested under a matched field are not
                // searched.
                if (name is not null && full == p) results.Add(dict);
                else if (dict.GetValueOrDefault<QPdfArray>("/Kids") is { } kids) Walk(kids.Items, full);
            }
        }
    }

    /// <summary>The widget dictionaries in a field's subtree, the field itself included when it is a widget.</summary>
    private static IEnumerable<QPdfDict> Descendants(QPdfDict dict)
    {
        var seen = new HashSet<QPdfObjectId>();
        return Walk(dict);

        IEnumerable<QPdfDict> Walk(QPdfDict node)
        {
            // The walk is lazy, and the seen set covers every node visited in one enumeration of
            // the result.
            if (node.IsIndirect() && !seen.Add(node.GetId())) yield break;
            if (node.GetValueOrDefault<QPdfName>("/Subtype")?.Value == "/Widget")
                yield return node;
            if (node.GetValueOrDefault<QPdfArray>("/Kids") is { } kids)
                foreach (var kid in kids.Items.OfType<QPdfDict>())
                    foreach (var d in Walk(kid)) yield return d;
        }
    }

    /// <summary>Keeps a field (so it still exports a known-empty value) but empties its value and any value-rendering appearance.</summary>
    private static void Formfield(QPdfDict dict)
    {
        var seen = new HashSet<QPdfObjectId>();
        Scrub(dict);

        void Scrub(QPdfDict node)
        {
            // Only indirect objects have ids. This stops cyclic /Kids from being visited again.
            if (node.IsIndirect() && !seen.Add(node.GetId())) return;
            // Clears value, default value, rich value, selected indices and the option list.
            foreach (var key in new[] { "/V", "/DV", "/RV", "/I", "/Opt" })
                node.RemoveKey(key);
            // Kids carry /V too (radio groups); the widget appearance stream renders the value's label.
            if (node.GetValueOrDefault<QPdfArray>("/Kids") is { } kids)
                foreach (var kid in kids.Items.OfType<QPdfDict>()) Scrub(kid);
            // A widget's appearance stream and state would still render the old value, so both are
            // removed.
            if (node.GetValueOrDefault<QPdfName>("/Subtype")?.Value == "/Widget")
            {
                node.RemoveKey("/AP");
                node.RemoveKey("/AS");
            }
        }
    }

    /// <summary>The /PageLabels number-tree leaf governing <paramref name="page"/> (1-based), for the per-page /P override.</summary>
    private QPdfDict? PageLabelDict(int page)
    {
        if (doc.Root.GetValueOrDefault<QPdfDict>("/PageLabels") is not { } labels) return null;
        QPdfDict? best = null;
        var bestStart = -1;
        foreach (var (start, dict) in NumberLeaves(labels))
            if (start <= page - 1 && start > bestStart) { bestStart = start; best = dict; }
        // Null when no label covers the page or that label has no /P prefix to remove.
        return best?.HasKey("/P") == true ? best : null;

        static IEnumerable<(int Start, QPdfDict Dict)> NumberLeaves(QPdfDict node, int depth = 0)
        {
            // The depth cap bounds recursion through cyclic or very deep /Kids.
            if (depth > 32) yield break;
            if (node.GetValueOrDefault<QPdfArray>("/Nums") is { } nums)
                for (var i = 0; i + 1 < nums.Length; i += 2)
                    if (nums[i] is QPdfInteger key && nums[i + 1] is QPdfDict label) yield return (key.Value, label);
            if (node.GetValueOrDefault<QPdfArray>("/Kids") is { } kids)
                foreach (var kid in kids.Items.OfType<QPdfDict>())
                    foreach (var leaf in NumberLeaves(kid, depth + 1)) yield return leaf;
        }
    }

    /// <summary>
    /// Removes every element and attribute matching a <c>prefix:localName</c> XMP property from the
    /// /Metadata stream, or (<paramref name="dry"/>) only reports whether any is present.
    /// </summary>
    private bool XmpScrub(string path, bool dry)
    {
        // Without a metadata stream the property counts as absent, so the constructor reports it
        // missing.
        if (doc.Root.GetValueOrDefault<QPdfStream>("/Metadata") is not { } stream) return false;
        XDocument xmp;
        // XML that fails to parse is treated the same as an absent property.
        try { xmp = XDocument.Parse(Encoding.UTF8.GetString(stream.GetData()), LoadOptions.PreserveWhitespace); }
        catch (XmlException) { return false; }
        // "dc:title" gives prefix "dc" and local "title". "title" gives prefix "" and, since
        // IndexOf is -1, local "title".
        var prefix = path.Contains(':') ? path[..path.IndexOf(':')] : "";
        var local = path[(path.IndexOf(':') + 1)..];
        // Matching uses the prefix bound in the element's scope, not a fixed namespace URI.
        bool InNamespace(XName name, XElement scope) =>
            name.LocalName == local && scope.GetPrefixOfNamespace(name.Namespace) == prefix;
        var elements = xmp.Descendants().Where(e => InNamespace(e.Name, e)).ToList();
        var attributes = xmp.Descendants()
            .SelectMany(e => e.Attributes().Where(a => !a.IsNamespaceDeclaration && InNamespace(a.Name, e))).ToList();
        if (elements.Count == 0 && attributes.Count == 0) return false;
        if (dry) return true;
        // Matches are collected into lists before removal so the tree is not changed while it is
        // being enumerated.
        elements.ForEach(e => e.Remove());
        attributes.ForEach(a => a.Remove());
        // XDocument.ToString omits the XML declaration, so it is prepended again before the text
        // is written back as UTF-8.
        stream.ReplaceData(Encoding.UTF8.GetBytes(xmp.Declaration?.ToString()
                         + xmp.ToString(SaveOptions.DisableFormatting)));
        return true;
    }
}
