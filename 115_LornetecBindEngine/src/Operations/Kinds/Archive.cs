using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>
/// Archive:
/// a draft or finalised bundle is retired; never destroyed
/// (the flag is a value).
/// </summary>
internal sealed class Archive : OperationKind<JsonObject>
{
    public override Checked CheckState(
        OperationCheck check,
        JsonObject bundle,
        JsonObject payload)
    {
        var state = MatterJson.Str(bundle, "state");
        // Revising, archived and missing or unknown states are all refused.
        if (state is not ("draft" or "finalised"))
        {
            return Checked.Refuse("notArchivable");
        }
        return Checked.Ok;
    }

    public override void Project(
        Projection p,
        JsonObject payload)
    {
        if (p.Bundle is { } bundle)
        {
            // Only the state changes. Finals and everything else stay so Restore can pick the
            // earlier state.
            bundle["state"] = "archived";
        }
    }
}

/// <summary>
/// Restore an archived bundle (C3): back to finalised when the
/// bundle records any finals, else back to draft.
/// </summary>
internal sealed class Restore : OperationKind<JsonObject>
{
    public override Checked CheckState(
        OperationCheck check,
        JsonObject bundle,
        JsonObject payload)
    {
        if (MatterJson.Str(bundle, "state") != "archived")
        {
            return Checked.Refuse("notArchived");
        }
        return Checked.Ok;
    }

    public override void Project(
        Projection p,
        JsonObject payload)
    {
        if (p.Bundle is { } bundle)
        {
            // Example: one or more finals give "finalised". A missing, empty or non-array "finals"
            // gives "draft". Restore never returns a bundle to "revising", since a revising bundle
            // cannot be archived.
            bundle["state"] =
                bundle["finals"] is JsonArray a && a.Count > 0
                    ? "finalised"
                    : "draft";
        }
    }
}
