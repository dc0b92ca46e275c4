using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// Declare a missing document request. The id comes from the operation, so
/// projection and answer agree.
internal sealed class AddPlaceholder : OperationKind<OperationPayloadsAddPlaceholder> {
    public override void Project(Projection p, OperationPayloadsAddPlaceholder payload) {
        if (p.Bundle is not { } b) return;
        // For example, op 7 gives e-ph-7. While revising with latest final 3, the request gets
        // addedForFinal 4; otherwise it gets none.
        JsonObject node = new() {
            ["id"] = p.IdsFor(() => [$"e-ph-{p.Op.Id}"])[0],
            ["title"] = payload.Title,
            ["state"] = "placeholder",
        };
        // A request added while revising is for the next final, same as filling one.
        if (MatterJson.Str(b, "state") == "revising" && MatterJson.LatestFinal(b) is { } f)
            node["addedForFinal"] = (MatterJson.Int(f, "number") ?? 0) + 1;
        Tree.InsertNode(b["root"]!.AsObject(), payload.ParentId, payload.Index, node);
    }
}
