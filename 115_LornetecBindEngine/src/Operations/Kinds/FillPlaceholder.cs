using System.Linq;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// Fill a document request. A request from an earlier final stays and is met
/// by a new included entry right after it, added for the next final.
internal sealed class FillPlaceholder : OperationKind<OperationPayloadsFillPlaceholder> {
    public override void Project(Projection p, OperationPayloadsFillPlaceholder payload) {
        if (p.Bundle is not { } bundle || Tree.FindEntry(bundle["root"]!.AsObject(), payload.EntryId) is not { } e)
            return;
        // Before any final, or for a request made for a final not yet written,
        // filling updates the request in place.
        JsonObject? final = MatterJson.LatestFinal(bundle);
        int? n = final is null ? null : MatterJson.Int(final, "number");
        // A request without addedForFinal counts as made for final 1. With latest final 2,
        // addedForFinal 3 is filled in place, while 1 or 2 gets a new entry.
        if (n is not { } nn || (MatterJson.Int(e, "addedForFinal") ?? 1) > nn) {
            e["documentId"] = payload.DocumentId;
            e["state"] = "included";
            e.Remove("title");
            return;
        }
        JsonObject entry = new() {
            ["id"] = p.IdsFor(() => [$"e-{payload.DocumentId}-for-{payload.EntryId}"])[0],
            ["documentId"] = payload.DocumentId,
            ["state"] = "included",
        };
        // Reached only with a final number, so this is always that number plus one.
        entry["addedForFinal"] = n is { } nf ? nf + 1 : null;
        entry["fills"] = payload.EntryId;
        JsonObject rootNode = bundle["root"]!.AsObject();
        (JsonObject Node, JsonObject Parent, int At)? at = Tree.FindNode(rootNode, payload.EntryId);
        JsonArray? series = MatterJson.PackOf(p.Matter, bundle)["identifierSeries"] as JsonArray;
        // With a series allowing sub-identifiers, the entry goes straight after the request in the
        // same parent; otherwise Place is given the same parent and index.
        if (series?.Any(s => s is not null && MatterJson.Str(s, "subIdentifiers") == "allowed") == true && at is (_, var parent, var atIndex))
            Tree.InsertNode(rootNode, MatterJson.Str(parent, "id"), atIndex + 1, entry);
        else
            // Otherwise the engine places it after the request.
            OperationEngine.Place(p.Matter, bundle, entry, at is { } found ? MatterJson.Str(found.Parent, "id") : null,
                (at?.At ?? 0) + 1);
    }
}
