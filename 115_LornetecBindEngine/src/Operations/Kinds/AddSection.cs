/*
 * Two operation kinds that reshape the bundle's section tree. One inserts a new empty section, and
 * the other moves a section's trailing children into a new sibling section. Each kind has a
 * CheckBundle step that may refuse or rewrite the payload, and a Project step that edits the
 * bundle. Project re-finds its target and quietly does nothing if the target is gone.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// Add a section under a section or at the root. The id comes from the
/// operation, so projection and answer agree.
internal sealed class AddSection : OperationKind<OperationPayloadsAddSection> {
    public override Checked CheckBundle(OperationCheck check, JsonObject bundle, OperationPayloadsAddSection payload)
        => Tree.IsInnerSection(bundle["root"]!.AsObject(), payload.ParentId) ? Checked.Refuse("sectionInSection") : Checked.Ok;

    public override void Project(Projection p, OperationPayloadsAddSection payload) {
        if (p.Bundle is not { } b) return;
        JsonObject node = new() {
            ["id"] = p.IdsFor(() => [$"s-{p.Op.Id}"])[0],
            ["title"] = payload.Title,
        };
        MatterJson.Put(node, "numbering", payload.Numbering);
        // Children is set after numbering so it stays the last key, since JsonObject keeps
        // insertion order.
        node["children"] = new JsonArray();
        Tree.InsertNode(b["root"]!.AsObject(), payload.ParentId, payload.Index, node);
    }
}

/// Split a section's children at an index into a new sibling section right
/// after. The new id comes from the operation.
internal sealed class SplitSection : OperationKind<OperationPayloadsSplitSection> {
    internal const string DefaultTitle = "New section";

    public override Checked CheckBundle(OperationCheck check, JsonObject bundle, OperationPayloadsSplitSection payload) {
        (JsonObject node, _, _) = Tree.FindNode(bundle["root"]!.AsObject(), payload.SectionId) ?? default;
        // AtIndex may equal the child count, which yields an empty new section; a negative or
        // larger index is refused as notFound.
        if (node is null || !Tree.IsSection(node) || payload.AtIndex < 0 || payload.AtIndex > Tree.Children(node).Count)
            return Checked.Refuse("notFound");
        // In a continueSeries revision without renumberOnContinuation, the split is refused if any
        // entry in the children from AtIndex on is finalised, since those children move. For
        // example, AtIndex 2 of 5 children checks children 2 to 4.
        if (MatterJson.Str(bundle, "state") == "revising"
            && MatterJson.Str(bundle, "revisionKind") == "continueSeries"
            && !MatterJson.Bool(MatterJson.PackOf(check.Matter, bundle)["changePolicy"], "renumberOnContinuation")
            && Tree.Children(node).OfType<JsonObject>().Skip(payload.AtIndex).SelectMany(Tree.EntriesOf)
                .Any(e => MatterJson.FinalisedEntry(bundle, e)))
            return Checked.Refuse("moveFinalised");
        // Returns a copy of the sent payload with a missing title resolved to DefaultTitle.
        var tidy = (JsonObject)check.Payload.DeepClone();
        tidy["title"] = payload.Title ?? DefaultTitle;
        return new Checked(null, tidy);
    }

    public override void Project(Projection p, OperationPayloadsSplitSection payload) {
        if (p.Bundle is not { } b
            || Tree.FindNode(b["root"]!.AsObject(), payload.SectionId) is not (var node, var parent, var at)
            || !Tree.IsSection(node)) return;
        JsonArray kids = Tree.Children(node);
        JsonArray tail = [];
        // Removing at the same index shifts later children down, so the tail keeps its order:
        // [a,b,c,d] at 1 leaves [a] and tail [b,c,d]. A node must leave its parent before it can
        // be added elsewhere.
        while (kids.Count > payload.AtIndex) { JsonNode? k = kids[payload.AtIndex]; kids.RemoveAt(payload.AtIndex); tail.Add(k); }
        JsonObject split = new() {
            ["id"] = p.IdsFor(() => [$"s-{p.Op.Id}"])[0],
            ["title"] = payload.Title ?? DefaultTitle,
            ["children"] = tail,
        };
        // Placed at at + 1, right after the section that was split.
        Tree.Children(parent).Insert(at + 1, split);
    }
}
