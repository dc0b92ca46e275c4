using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>
/// Revise: only a finalised bundle can be reopened.
/// When the bundle's pack sets changePolicy.continuations to
/// newSeriesOnly, a continuation is refused: the run must be a
/// fresh one.
/// </summary>
internal sealed class StartRevision : OperationKind<OperationPayloadsStartRevision>
{
    public override Checked CheckState(
        OperationCheck check,
        JsonObject bundle,
        OperationPayloadsStartRevision payload)
    {
        if (MatterJson.Str(bundle, "state") != "finalised")
        {
            return Checked.Refuse("notFinalised");
        }
        var packJson = MatterJson.PackOf(check.Matter, bundle);
        // A missing changePolicy or continuations value yields null, which allows either revision
        // kind.
        var policy = MatterJson.Str(
            packJson["changePolicy"],
            "continuations");
        if (policy == "newSeriesOnly" &&
            payload.Kind == RevisionKind.Continuation)
        {
            // The pack name falls back to "" so the refusal always carries the key.
            return Checked.Refuse("newSeriesOnly", new Dictionary<string, object?>
            {
                ["pack"] = MatterJson.Str(packJson, "name") ?? ""
            });
        }
        return Checked.Ok;
    }

    public override void Project(
        Projection p,
        OperationPayloadsStartRevision payload)
    {
        if (p.Bundle == null)
        {
            return;
        }
        // State and kind are set together; DiscardRevision removes the kind when it returns the
        // bundle to finalised.
        p.Bundle["state"] = "revising";
        p.Bundle["revisionKind"] = MatterJson.Wire(payload.Kind);
    }
}

/// <summary>
/// Discard revision: a revising bundle returns
/// to finalised and its revision kind is dropped.
/// </summary>
internal sealed class DiscardRevision
    : OperationKind<JsonObject>
{
    public override Checked CheckState(
        OperationCheck check,
        JsonObject bundle,
        JsonObject payload)
    {
        if (MatterJson.Str(bundle, "state") != "revising")
        {
            return Checked.Refuse("notRevising");
        }
        return Checked.Ok;
    }

    public override void Project(
        Projection p,
        JsonObject payload)
    {
        if (p.Bundle == null)
        {
            return;
        }
        // Only the state and kind revert. Any other change made while revising stays on the
        // bundle.
        p.Bundle["state"] = "finalised";
        p.Bundle.Remove("revisionKind");
    }
}
