using System.Text.Json.Nodes;

using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>Sets an entry's page selection (pages 1..pageCount). An empty
/// selection excludes an included entry for noPages; a non-empty one
/// re-includes an entry excluded that way. An out-of-range page is refused
/// with its number.</summary>
internal sealed class SetPageSelection : OperationKind<OperationPayloadsSetPageSelection>
{
    public override string EntryId(OperationPayloadsSetPageSelection payload) => payload.EntryId;

    public override Checked CheckBundle(OperationCheck check, JsonObject bundle, OperationPayloadsSetPageSelection payload)
    {
        var entry = Tree.FindEntry(bundle["root"]!.AsObject(), payload.EntryId);
        var pages = OperationEngine.EntryPages(check.Matter, entry);
        // A null selection always passes. Only the first out-of-range page is reported; with 12
        // pages, page 13 is refused as { page: 13 }.
        foreach (var page in payload.Pages ?? [])
            if (page < 1 || page > pages) return Checked.Refuse("notFound", new Dictionary<string, object> { ["page"] = page });
        return Checked.Ok;
    }

    public override string? BatchTarget(OperationEngine engine, Op op, OperationPayloadsSetPageSelection payload)
    => payload.EntryId + ":" + engine.SequenceEditOf(op.BundleId, payload.EntryId, payload.Pages);

    public override void Project(Projection p, OperationPayloadsSetPageSelection payload)
    {
        var bundle = p.Bundle;
        if (bundle == null || Tree.FindEntry(bundle["root"]!.AsObject(), payload.EntryId) is not
        { } node) return;
        // A null selection clears the field rather than writing an empty array.
        MatterJson.Put(node, "pageSelection", payload.Pages == null ? null : new JsonArray([.. payload.Pages.Select(x => (JsonNode)x)]));
        if (payload.Pages is { Count: 0 })
        { // an empty selection excludes the entry
            // Only an included entry is excluded; an entry in another state keeps it and just
            // stores the empty selection.
            if (MatterJson.Str(node, "state") == "included")
            {
                node["state"] = "excluded"; node["excludedReason"] = "noPages";
            }
        }
        else if (MatterJson.Str(node, "excludedReason") == "noPages")
        { node["state"] = "included"; node.Remove("excludedReason"); }
    }
}
