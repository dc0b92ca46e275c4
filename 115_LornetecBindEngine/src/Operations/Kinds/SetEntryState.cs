using System.Text.Json.Nodes;

using Lornetec.Bind.Types;
using Lornetec.Bind.Engine.Views.Numbering;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>Sets an entry's state. A removal takes its kind from the
/// pack's change policy; replacedBy names an included entry that
/// supersedes the removed one.</summary>
internal sealed class SetEntryState : OperationKind<OperationPayloadsSetEntryState>
{
    public override string EntryId(OperationPayloadsSetEntryState payload) => payload.EntryId;

    /// <summary>notFound: replacedBy names no entry. notAllowed: replacedBy
    /// names the entry itself or one that is not included. Otherwise echoes
    /// the state the removal action yields.</summary>
    public override Checked CheckBundle(OperationCheck check, JsonObject bundle, OperationPayloadsSetEntryState payload)
    {
        // replacedBy is checked even when the new state is included. An unknown id is refused
        // before a self-reference or a non-included target.
        if (payload.ReplacedBy is { } r)
            if (Tree.FindEntry(bundle["root"]!.AsObject(), r) is not
            { } other) return Checked.Refuse("notFound");
            else if (r == payload.EntryId || MatterJson.Str(other, "state") != "included")
                return Checked.Refuse("notAllowed");
        if (payload.State == EntryState.Included) return Checked.Ok;
        var action = check.Engine.RemovalActionFor(bundle, payload.EntryId);
        // Any action other than the two exclusions echoes "removed".
        var removal = action is RemovalAction.excluded or RemovalAction.excludedBySection
        ? "excluded" : "removed";
        var echo = check.Payload.DeepClone().AsObject();
        echo["state"] = removal;
        return new Checked(null, echo);
    }

    public override void Project(Projection p, OperationPayloadsSetEntryState payload)
    {
        var bundle = p.Bundle;
        if (bundle == null || Tree.FindEntry(bundle["root"]!.AsObject(), payload.EntryId) is not
        { } node) return;
        var state = MatterJson.Wire(payload.State);
        node["state"] = state;
        var removal = state == "removed";
        // removalKind, removalReason and replacedBy are written only for a removed entry; every
        // other state passes null for them.
        MatterJson.Put(node, "removalKind", removal ? RemovalKindOf(MatterJson.PackOf(p.Matter, bundle)) : null);
        MatterJson.Put(node, "removalReason", removal ? payload.Reason is { } r ? MatterJson.Wire(r) : null : null);
        MatterJson.Put(node, "replacedBy", removal ? payload.ReplacedBy : null);
        // Dropped on every state change, so a noPages marker never outlives the state it
        // explained.
        node.Remove("excludedReason");
        // Re-including an entry whose selection is empty drops the selection, so it is not left
        // with no pages.
        if (state == "included" && node["pageSelection"] is JsonArray { Count: 0 })
            node.Remove("pageSelection");
    }

    /// <summary>
    /// A missing or "forbidden" removals policy yields no kind; otherwise the policy's value is
    /// stored as given.
    /// </summary>
    private static JsonNode? RemovalKindOf(JsonObject pack)
        => MatterJson.Str(pack["changePolicy"], "removals") is { } removals && removals != "forbidden"
            ? JsonValue.Create(removals) : null;
}
