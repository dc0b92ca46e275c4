/*
 * Checks that every payload document exists in the matter. It then projects one included entry
 * node per document and places them all together under the payload's parent at its index. The new
 * ids avoid both the ids already in the tree and the ids the engine lists as made by this kind for
 * the bundle.
 */
using System.Text.Json.Nodes;

using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>Adds one entry per library document under the given parent;
/// unknown documents are refused as notFound. In a revising bundle the
/// entries are marked as added for the next final.</summary>
internal sealed class AddEntries : OperationKind<OperationPayloadsAddEntries>
{
    public override Checked CheckBundle(OperationCheck check, JsonObject bundle, OperationPayloadsAddEntries payload)
    {
        if (payload.DocumentIds.Any(d => MatterJson.Doc(check.Matter, d) == null)) return Checked.Refuse("notFound");
        return Checked.Ok;
    }

    public override void Project(Projection p, OperationPayloadsAddEntries payload)
    {
        var bundle = p.Bundle;
        if (bundle == null) return;
        var ending = MatterJson.LatestFinal(bundle);
        // Taken ids cover both the live tree and earlier ids from this kind for the same bundle.
        var taken = new HashSet<string>(
        Tree.EntriesOf(bundle["root"]!.AsObject()).Select(e => MatterJson.Str(e, "id")!)
        .Concat(p.Engine.MadeBy(Name, p.Op.BundleId)));
        // Ids go e-<doc>, then e-<doc>-2, -3 and so on; with e-d1 taken, d1 gets e-d1-2, and a
        // repeated document gets the next suffix.
        var ids = p.IdsFor(() => payload.DocumentIds.Select(d =>
        { var id = "e-" + d; for (int n = 2; taken.Contains(id); n++) id = $"e-{d}-{n}"; taken.Add(id); return id; }).ToArray());
        var nodes = payload.DocumentIds.Select((d, i) =>
        {
            var n = new JsonObject
            {
                ["id"] = ids[i],
                ["documentId"] = d,
                ["state"] = "included",
            };
            // A latest final numbered 3 stamps 4; with no final, this stamps 1.
            if (MatterJson.Str(bundle, "state") == "revising")
                n["addedForFinal"] = ((ending == null ? null : MatterJson.Int(ending, "number")) ?? 0) + 1;
            return n;
        }).ToList();
        OperationEngine.Place(p.Matter, bundle, nodes, payload.ParentId, payload.Index);
    }
}
