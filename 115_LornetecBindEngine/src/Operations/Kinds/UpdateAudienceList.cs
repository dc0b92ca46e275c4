/*
 * Moves the matter to a chosen version of an audience list from the engine settings. Check and
 * redo share one validation. The list must exist, keep the current list's trust order, and pass
 * Audiences.InUse for the uses it would affect. Undo weighs the old list captured at projection.
 * It also names sets created since and still reached by a mark or term.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

internal sealed class UpdateAudienceList : OperationKind<OperationPayloadsUpdateAudienceList>
{
    public override RefusalDto? Check(OperationCheck check, OperationPayloadsUpdateAudienceList payload) =>
        ValidateList(check.Engine, check.Engine.Options.Settings?.AudienceList(payload.ListId, payload.Version));

    public override void Project(Projection p, OperationPayloadsUpdateAudienceList payload)
    {
        // Layout: [0] is the new list JSON, or empty when settings lack it. [1] is the matter's
        // current list JSON. The matter's set ids follow. CheckReversal reads op.Made in this
        // layout.
        var ids = p.IdsFor(() => new[]
        {
            p.Engine.Options.Settings?.AudienceList(payload.ListId, payload.Version)?.ToJsonString() ?? "",
            p.Matter["audienceList"].ToJsonString(),
        }.Concat(Audiences.SetIds(p.Matter)).ToArray());
        // An empty ids[0] leaves the matter unchanged.
        if (ids[0].Length > 0)
            Audiences.MoveTo(p.Matter, JsonNode.Parse(ids[0])!.AsObject());
    }

    public override RefusalDto? CheckReversal(OperationEngine engine, Op op, string to)
    {
        // Redo validates the captured new list. A missing or empty entry yields notFound.
        if (to == "redo") return ValidateList(engine, op.Made?.Length > 0 && !string.IsNullOrEmpty(op.Made[0]) ? JsonNode.Parse(op.Made[0])!.AsObject() : null);
        if (op.Made == null || op.Made.Length < 2) return null;            // nothing was captured to undo
        var oldList = JsonNode.Parse(op.Made[1])!.AsObject();
        oldList.Remove("replaces");
        var uses = new List<string>();
        uses.AddRange(Audiences.Uses(engine.Snapshot, oldList, engine.MarkedSetIds()));
        // op.Made[2..] are the set ids present at projection, so only sets added later are counted
        // here.
        uses.AddRange(Sets(engine, op.Made[2..]));
        return Audiences.InUse(uses);
    }

    // Names of the sets still in use, by a mark or a term, that are not among the given ids.
    private static IEnumerable<string> Sets(OperationEngine engine, string[] ids)
    {
        // No captured set ids means no sets are reported.
        if (ids.Length == 0) return [];
        var matter = engine.Snapshot;
        // Marks and terms resolve through Audiences.SetOf. An unresolved id adds null, which
        // matches no set.
        var reachable = engine.LiveMarkedSetIds().Concat(MatterJson.Objects(matter, "terms").Select(t => MatterJson.Str(t, "redactionSetId")))
            .Select(id => Audiences.SetOf(matter, id) is { } set ? MatterJson.Str(set, "id") : null).ToHashSet();
        return MatterJson.Objects(matter, "redactionSets")
            .Where(s => !ids.Contains(MatterJson.Str(s, "id")) && reachable.Contains(MatterJson.Str(s, "id"))).Select(s => Audiences.SetName(matter, s));
    }

    private static RefusalDto? ValidateList(OperationEngine engine, JsonObject? list)
    {
        if (list == null) return new RefusalDto { ReasonKey = "notFound" };
        // The current list is compared with the target before any uses are weighed.
        if (!Audiences.KeepsTrustOrder(engine.Snapshot["audienceList"].AsObject(), list)) return new RefusalDto { ReasonKey = "invalidAudienceMapping" };
        return Audiences.InUse(Audiences.Uses(engine.Snapshot, list, engine.MarkedSetIds()));
    }
}
