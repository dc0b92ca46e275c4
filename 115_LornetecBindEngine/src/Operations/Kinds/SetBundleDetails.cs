using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>
/// Setup: the bundle's details and party set. Party
/// overrides are checked against the matter; overrides merge key
/// by key, and keys listed in <c>useMatter</c> are dropped so the
/// matter's value applies again.
/// </summary>
internal sealed class SetBundleDetails : OperationKind<JsonObject>
{
    public override RefusalDto? Check(
        OperationCheck check,
        JsonObject payload) =>
        Audiences.PartiesRefusal(
            check.Matter,
            payload["overrides"]?["parties"]);

    public override void Project(
        Projection p,
        JsonObject payload)
    {
        if (p.Bundle is null)
        {
            return;
        }
        // Details are replaced whole, not merged.
        if (payload["details"] is { } details)
        {
            p.Bundle["details"] = details.DeepClone();
        }
        var overrides =
            p.Bundle["overrides"]?.DeepClone() as JsonObject ?? [];
        var incoming =
            payload["overrides"] as JsonObject ?? [];
        // Only top-level override keys merge; a nested value replaces the stored one entirely.
        foreach (var (key, value) in incoming)
        {
            overrides[key] = value?.DeepClone();
        }
        var useMatter =
            payload["useMatter"] as JsonArray ?? [];
        // Applied after the incoming overrides, so a key both sent and listed here ends up
        // removed. Each entry must be a string.
        foreach (var inquiry in useMatter)
        {
            overrides.Remove((string)inquiry!);
        }
        // An empty overrides object is dropped instead of being stored as {}.
        if (overrides.Count > 0)
        {
            p.Bundle["overrides"] = overrides;
        }
        else
        {
            p.Bundle.Remove("overrides");
        }
    }
}
