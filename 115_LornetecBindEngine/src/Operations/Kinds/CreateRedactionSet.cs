/*
 * Creates a redaction set from a hiddenFrom rule. Check refuses a rule that hides nobody or that
 * hides the first tier of the audience list. Projection treats the rule key as the set's identity.
 * If a set with that key exists, nothing is added. A matching preset lends its id and is recorded
 * as the set's preset.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

internal sealed class CreateRedactionSet : OperationKind<OperationPayloadsCreateRedactionSet>
{
    public override RefusalDto? Check(OperationCheck check, OperationPayloadsCreateRedactionSet payload)
    {
        var hiddenFrom = MatterJson.Node(payload.HiddenFrom).AsObject();
        // The id of the first tier in the audience list is the one this rule may not hide.
        return Audiences.HidesNobody(hiddenFrom) || Audiences.Hides(check.Matter, hiddenFrom, MatterJson.Str(MatterJson.Objects(check.Matter["audienceList"], "tiers").First(), "id"))
            ? new RefusalDto { ReasonKey = "invalidRule" }
            : null;
    }

    public override void Project(Projection p, OperationPayloadsCreateRedactionSet payload)
    {
        var matter = p.Matter;
        var hiddenFrom = MatterJson.Node(payload.HiddenFrom).AsObject();
        var rule = Audiences.RuleKey(hiddenFrom);
        // The same rule never makes a second set, whatever name is asked for.
        if (MatterJson.Objects(matter, "redactionSets").Any(s => Audiences.RuleKey(s["hiddenFrom"].AsObject()) == rule))
            return;
        var preset = MatterJson.Objects(matter["audienceList"], "presets").FirstOrDefault(x => Audiences.RuleKey(x["hiddenFrom"].AsObject()) == rule);
        var presetId = preset != null ? MatterJson.Str(preset, "id") : null;
        // With no matching preset and op id 42, the id is "set-42".
        var id = p.IdsFor(() => new[] { presetId ?? "set-" + p.Op.Id })[0];
        var set = new JsonObject { ["id"] = id };
        MatterJson.Put(set, "name", payload.Name);
        set["hiddenFrom"] = hiddenFrom;
        MatterJson.Put(set, "preset", presetId);
        MatterJson.Items(matter, "redactionSets").Add(set);
    }
}
