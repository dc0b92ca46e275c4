using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

internal sealed class SetMatterDetails : OperationKind<JsonObject>
{
    public override RefusalDto? Check(OperationCheck check, JsonObject payload) =>
        Audiences.PartiesRefusal(check.Matter, payload["case"]?["parties"]);

    public override void Project(Projection p, JsonObject payload)
    {
        // A payload without a case object changes nothing.
        if (payload["case"] is not JsonObject wanted) return;
        // A missing case is created with empty fields before the keys are copied.
        if (p.Matter["case"] is not JsonObject d)
            p.Matter["case"] = d = new JsonObject { ["caseTitle"] = "", ["claimNumber"] = "", ["court"] = "", ["parties"] = new JsonArray() };
        // Only the keys present are set, so one key can be cleared while the rest keep their values.
        CopyKeys(d, wanted);
    }

    private static void CopyKeys(JsonObject dest, JsonObject wanted)
    {
        // Values are cloned because a JsonNode can belong to only one parent.
        foreach (var (key, value) in wanted)
            dest[key] = value?.DeepClone();
    }
}
