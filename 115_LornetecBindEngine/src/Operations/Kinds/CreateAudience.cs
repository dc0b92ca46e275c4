/*
 * Adds a custom audience to the matter. Creating it and redoing it both require the tier it is
 * treated as to exist in the matter. An undo collects the names of everything still assigned to
 * the audience and passes them to Audiences.InUse for the refusal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

internal sealed class CreateAudience : OperationKind<OperationPayloadsCreateAudience>
{
    public override RefusalDto? Check(OperationCheck check, OperationPayloadsCreateAudience payload) =>
        ValidateTreatAs(check.Matter, payload);

    /// <summary>
    /// The id is "aud-" plus the op id, and CheckReversal reads it back as op.Made[0].
    /// </summary>
    public override void Project(Projection p, OperationPayloadsCreateAudience payload) =>
        MatterJson.Items(p.Matter, "customAudiences")
            .Add(new JsonObject { ["id"] = p.IdsFor(() => new[] { "aud-" + p.Op.Id })[0], ["name"] = payload.Name, ["treatAs"] = payload.TreatAs });

    public override RefusalDto? CheckReversal(OperationEngine engine, Op op, string to)
    {
        var matter = engine.Snapshot;
        // Redo rereads the stored payload and checks its tier against the current snapshot, which
        // may differ from the one it was created on.
        if (to == "redo")
            return ValidateTreatAs(matter, MatterJson.Read<OperationPayloadsCreateAudience>(op.Payload));
        // The uses counted are bundles and parties assigned to this audience, and redaction sets
        // naming it in hiddenFrom.also.
        var audienceId = op.Made?[0];
        var uses = new List<string>();
        uses.AddRange(MatterJson.Objects(matter, "bundles").Where(b => MatterJson.Str(b, "audienceId") == audienceId).Select(b => MatterJson.Str(b, "name")));
        uses.AddRange(Audiences.PartiesOf(matter).Where(p => MatterJson.Str(p, "audienceId") == audienceId).Select(p => MatterJson.Str(p, "name")));
        uses.AddRange(MatterJson.Objects(matter, "redactionSets")
            .Where(s => s["hiddenFrom"]?["also"] is JsonArray also && also.Any(x => (string?)x == audienceId)).Select(s => Audiences.SetName(matter, s)));
        return Audiences.InUse(uses);
    }

    // The audience must be treated as a tier the matter knows.
    private static RefusalDto? ValidateTreatAs(JsonObject matter, OperationPayloadsCreateAudience payload) => Audiences.RankOf(matter, payload.TreatAs) >= 0 ? null : new RefusalDto { ReasonKey = "notFound" };
}
