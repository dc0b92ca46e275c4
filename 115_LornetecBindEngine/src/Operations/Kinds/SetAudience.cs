using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>
/// `setAudience` — moves the bundle's audience pointer. An audience that isn't
/// in the matter is refused, both when applied and when redone.
/// </summary>
internal sealed class SetAudience : OperationKind<OperationPayloadsSetAudience>
{
    public override RefusalDto? Check(OperationCheck check, OperationPayloadsSetAudience payload) =>
        AudienceIssue(check.Matter, payload.AudienceId);

    /// <summary>
    /// Only a redo is checked, against the current snapshot; any other direction is never refused
    /// here.
    /// </summary>
    public override RefusalDto? CheckReversal(OperationEngine engine, Op op, string to) =>
        to == "redo" ? AudienceIssue(engine.Snapshot, MatterJson.Str(op.Payload, "audienceId")) : null;

    private static RefusalDto? AudienceIssue(JsonObject m, string? id) =>
        Audiences.IsAudience(m, id) ? null : new RefusalDto { ReasonKey = "notFound" };

    public override void Project(Projection p, OperationPayloadsSetAudience payload)
    {
        // Without a bundle nothing is set, and no refusal is raised.
        if (p.Bundle != null) p.Bundle["audienceId"] = payload.AudienceId;
    }
}
