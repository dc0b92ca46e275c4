using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>The user's assembly: a tree of sections holding entries, carried as JsonNode.
/// A node is a section when it holds children.</summary>
internal static class Tree
{
    // ---- queries ----

    /// <summary>A section is any node holding children.</summary>
    public static bool IsSection(JsonObject node) => node.ContainsKey("children");

    /// <summary>Whether a parent id names a section other than the root.</summary>
    public static bool IsInnerSection(JsonObject root, string? parentId) =>
        parentId is { Length: > 0 } id && FindSection(root, id) is { } s && s != root;

    public static JsonArray Children(JsonObject section) => MatterJson.Items(section, "children");

    /// <summary>A section's entries, recursively in order.</summary>
    public static IEnumerable<JsonObject> EntriesOf(JsonObject node) =>
        IsSection(node) ? Children(node).OfType<JsonObject>().SelectMany(EntriesOf) : [node];

    /// <summary>
    /// Depth-first in child order, and the first match wins. The root is never matched, and Parent
    /// is the section directly holding the hit.
    /// </summary>
    public static (JsonObject Node, JsonObject Parent, int Index)? FindNode(JsonObject root, string id)
    {
        var kids = Children(root);
        for (var i = 0; i < kids.Count; i++)
        {
            var child = kids[i].AsObject();
            if (child.Str("id") == id) return (child, root, i);
            if (IsSection(child) && FindNode(child, id) is { } hit) return hit;
        }
        return null;
    }

    public static JsonObject? FindSection(JsonObject root, string id)
    {
        if (root.Str("id") == id) return root;
        var hit = FindNode(root, id);
        return hit is { Node: var n } && IsSection(n) ? n : null;
    }

    public static JsonObject? FindEntry(JsonObject root, string id)
    {
        var hit = FindNode(root, id);
        return hit is { Node: var n } && !IsSection(n) ? n : null;
    }

    /// <summary>Detach a node. Its (possibly emptied) section stays.</summary>
    public static JsonObject? RemoveNode(JsonObject root, string id)
    {
        if (FindNode(root, id) is not var (node, parent, index)) return null;
        Children(parent).RemoveAt(index);
        return node;
    }

    /// <summary>The section immediately before an index, when there is one.</summary>
    public static JsonObject? SectionBefore(JsonObject parent, int index) =>
        index > 0 && Children(parent)[index - 1] is JsonObject o && IsSection(o) ? o : null;

    /// <summary>Remove a section; its children move into the section before it, or take its
    /// place at its level when there is none.</summary>
    public static void DissolveSection(JsonObject root, string id)
    {
        // Missing ids and entries are ignored. The root can't be dissolved, since FindNode never
        // matches it.
        if (FindNode(root, id) is not var (node, parent, index) || !IsSection(node)) return;

        // The section before it takes the children in when there's one to hold them;
        // otherwise the children take its place.
        var before = SectionBefore(parent, index);
        // Copied out and cleared before re-adding: a JsonNode can have only one parent, and adding
        // one that is still attached throws.
        var kids = Children(node).Select(c => (JsonNode?)c).ToList();
        Children(node).Clear();
        var siblings = Children(parent);
        siblings.RemoveAt(index);
        if (before is not null)
            foreach (var k in kids) Children(before).Add(k);
        else
            for (var at = 0; at < kids.Count; at++) siblings.Insert(index + at, kids[at]);
    }

    /// <summary>Insert nodes at an index within a section (null index = its end; the root when
    /// the section isn't found). The index clamps.</summary>
    public static void InsertNode(JsonObject root, string parentId, int? index, IReadOnlyList<JsonObject> nodes)
    {
        // An empty id, an unknown id or an entry's id all fall back to the root.
        var parent = (parentId is { Length: > 0 } ? FindSection(root, parentId) : null) ?? root;
        var children = Children(parent);
        var at = index ?? children.Count;
        // With 3 children, index 9 becomes 3 and -2 becomes 0.
        at = Math.Max(0, Math.Min(at, children.Count));
        foreach (var node in nodes) children.Insert(at++, node);
    }

    /// <summary>The drop target at a position: the entry there, else the section itself.</summary>
    public static DropTarget DropTargetAt(JsonObject root, string? parentId, int? index)
    {
        var parent = (parentId is { Length: > 0 } ? FindSection(root, parentId) : null) ?? root;
        var children = Children(parent);
        // An out-of-range index, or a section at that position, drops onto the parent section
        // instead.
        JsonObject? sibling = index is { } i && i >= 0 && i < children.Count ? children[i].AsObject() : null;
        return sibling is not null && !IsSection(sibling)
            ? new(DropKind.Entry, MatterJson.Str(sibling, "id")!)
            : new(DropKind.Section, MatterJson.Str(parent, "id")!);
    }

    /// <summary>Whether a bundle is revising to continue its series.</summary>
    public static bool Continuation(JsonObject bundle) =>
        bundle.Str("state") == "revising" && bundle.Str("revisionKind") == "continueSeries";

    /// <summary>The target restated through the pack's policy for a continuation's additions:
    /// `end` places at the end, `endOfSection` at the end of the target's section (the end
    /// when that is the root), anything else where dropped.</summary>
    public static DropTarget PlacementFor(JsonObject bundle, JsonObject root, JsonObject pack, DropTarget target)
    {
        if (!Continuation(bundle)) return target;
        switch (pack["changePolicy"].Str("additions"))
        {
            case "end": return DropTarget.End;
            case "endOfSection":
                // An entry target resolves to the section holding it. An entry not in the tree
                // gives null, and so the end.
                var section = target.Kind == DropKind.Section ? target.Id : FindNode(root, target.Id)?.Parent.Str("id");
                // An addition aimed at the root's own level goes to the end instead.
                return section is not null && section != root.Str("id") ? new(DropKind.Section, section) : DropTarget.End;
            default: return target;
        }
    }

    /// <summary>A move within a continuation keeps the dropped target unless, where the drop
    /// would go, an entry after it in the placed section belongs to a final already adopted;
    /// then it takes the placement the policy would give it as an addition.</summary>
    public static DropTarget MovePlacementFor(JsonObject bundle, JsonObject root, JsonObject pack, DropTarget target)
    {
        var placed = PlacementFor(bundle, root, pack, target);
        if (!Continuation(bundle) || pack["changePolicy"].Str("additions") == "anywhere") return placed;
        // The trial insert runs on a copy, so the real tree is untouched.
        var probe = root.DeepClone().AsObject();
        // The NUL in the probe id keeps it apart from real ids. Any supplement section made in the
        // copy is discarded, so its title is left empty.
        InsertEntries(probe, [new JsonObject { ["id"] = "\0probe", ["state"] = "included" }], target, "");
        var section = placed.Kind == DropKind.Section ? FindSection(probe, placed.Id!) : probe;
        var entries = section is null ? new List<JsonObject>() : EntriesOf(section).ToList();
        var at = entries.FindIndex(e => e.Str("id") == "\0probe");
        // If the probe didn't land because the target isn't in the tree, the policy placement
        // stands.
        return at < 0 || entries.Skip(at + 1).Any(e => MatterJson.FinalisedEntry(bundle, e)) ? placed : target;
    }

    /// <summary>Insert entries at a drop target: at the end into the supplement section (created
    /// with the given title when missing), at a section's end, or before an entry. Nothing is
    /// inserted when the target isn't found.</summary>
    public static void InsertEntries(JsonObject root, IReadOnlyList<JsonObject> entries, DropTarget target, string supplementTitle)
    {
        switch (target.Kind)
        {
            case DropKind.End:
                // Only a supplement section directly under the root counts. One nested deeper is
                // not found, and a new one is added.
                var sec = Children(root).OfType<JsonObject>().FirstOrDefault(IsSupplement);
                if (sec is null)
                {
                    sec = new JsonObject { ["id"] = SupplementSection, ["title"] = supplementTitle, ["children"] = new JsonArray() };
                    Children(root).Add(sec);
                }
                foreach (var e in entries) Children(sec).Add((JsonNode)e);
                break;
            case DropKind.Section:
                if (FindSection(root, target.Id!) is { } section) foreach (var e in entries) Children(section).Add((JsonNode)e);
                break;
            default:
                // An entry target takes the new entries before it, in order. A section id matches
                // here too.
                if (FindNode(root, target.Id!) is var (node, parent, index))
                    for (var i = 0; i < entries.Count; i++) Children(parent).Insert(index + i, (JsonNode)entries[i]);
                break;
        }
    }

    /// <summary>The supplement section's well-known id.</summary>
    public const string SupplementSection = "s-supp";

    public const string SectionInSection = "sectionInSection";

    private static bool IsSupplement(JsonObject node) => IsSection(node) && node.Str("id") == SupplementSection;
}
