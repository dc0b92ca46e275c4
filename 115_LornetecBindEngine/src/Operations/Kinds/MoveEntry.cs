using System.Text.Json.Nodes;

using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>Moves an entry or a whole section. The node is removed, its
/// placement re-derived from the pack's rules, then reinserted at the drop
/// or wherever the rules place it.</summary>
internal sealed class MoveEntry : OperationKind<OperationPayloadsMoveEntry>
{
    public override string EntryId(OperationPayloadsMoveEntry payload) => payload.NodeId;

    /// <summary>sectionInSection: a section dropped inside a non-root
    /// section, or a section the rules would place elsewhere.
    /// additionPlacement: an entry the pack's rules would place elsewhere;
    /// the refusal carries the pack's name.</summary>
    public override Checked CheckBundle(OperationCheck check, JsonObject bundle, OperationPayloadsMoveEntry payload)
    {
        var root = bundle["root"]!.AsObject();
        // notFound: payload names a node not in the frozen bundle
        if (Tree.FindNode(root, payload.NodeId)?.Item1 is not { } node) return Checked.Refuse("notFound");
        // a section may only sit at the root
        if (Tree.IsSection(node) && Tree.IsInnerSection(root, payload.ParentId)) return Checked.Refuse("sectionInSection");
        var pack = MatterJson.PackOf(check.Matter, bundle);
        if (!PlacementChanged(bundle, pack, payload)) return Checked.Ok;
        return Tree.IsSection(node)
            ? Checked.Refuse("sectionInSection")
            : Checked.Refuse("additionPlacement", new Dictionary<string, object> { ["pack"] = MatterJson.Str(pack, "name") ?? "" });
    }

    private static bool PlacementChanged(JsonObject bundle, JsonObject pack,
    OperationPayloadsMoveEntry payload)
    {
        // Works on a clone so the check leaves the bundle untouched. The node is removed first so
        // the drop index is read as Project reads it.
        var kept = bundle["root"]!.DeepClone().AsObject();
        // A node that is not found reports no change; the notFound refusal above already covers
        // it.
        if (Tree.RemoveNode(kept, payload.NodeId) == null) return false;
        DropTarget drop = Tree.DropTargetAt(kept, payload.ParentId, payload.Index);
        // The rules accept the drop only by returning the same instance. Any other object, even an
        // equal one, counts as a change.
        return !ReferenceEquals(Tree.MovePlacementFor(bundle, kept, pack, drop), drop);
    }

    public override string? BatchTarget(OperationEngine engine, Op op, OperationPayloadsMoveEntry payload)
    => payload.NodeId;

    public override void Project(Projection p, OperationPayloadsMoveEntry payload)
    {
        var bundle = p.Bundle;
        if (bundle != null) MovePlaced(bundle, bundle["root"]!.AsObject(),
        MatterJson.PackOf(p.Matter, bundle), payload, "Supplementary documents");
    }

    /// <summary>Remove, re-derive placement, insert.</summary>
    private static void MovePlaced(JsonObject bundle, JsonObject root, JsonObject pack,
        OperationPayloadsMoveEntry payload, string createTitle)
    {
        // Removing before resolving the drop means Index refers to the tree without the node,
        // matching the check.
        var node = Tree.RemoveNode(root, payload.NodeId);
        if (node == null) return;
        DropTarget drop = Tree.DropTargetAt(root, payload.ParentId, payload.Index);
        DropTarget placement = Tree.MovePlacementFor(bundle, root, pack, drop);
        // Only an accepted drop goes in at the given index; otherwise the rules' placement is
        // used.
        if (ReferenceEquals(placement, drop))
            Tree.InsertNode(root, payload.ParentId, payload.Index, [node]);
        else
            Tree.InsertEntries(root, [node], placement, createTitle);
    }
}
