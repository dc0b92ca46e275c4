using System.Linq;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>
/// Consent to use a locked document as it is. The version with the given
/// source hash gets an unlocked entry holding the content hash, who gave the
/// consent and when. The check refuses it as an unknown kind.
/// </summary>
internal sealed class Unlock : OperationKind<OperationPayloadsUnlock>
{
    /// <summary>
    /// Always refuses, whatever the payload.
    /// </summary>
    public override RefusalDto? Check(OperationCheck check, OperationPayloadsUnlock payload) =>

        new() { ReasonKey = "unknownKind" };

    public override void Project(Projection p, OperationPayloadsUnlock payload)
    {
        // The version is matched by source hash, not by number, and the first match wins. A
        // missing document or an unmatched hash is a no-op.
        if (p.Doc is not { } doc || MatterJson.Objects(doc, "versions").FirstOrDefault(v => MatterJson.Str(v, "sha256") == payload.SourceHash) is not { } version)
        {
            return;
        }

        // Actor and time come from the first history record. Without one, the engine's actor is
        // used with an empty time.
        var rec = p.Op.History.FirstOrDefault();

        // Any earlier unlocked entry is replaced.
        version["unlocked"] = new JsonObject
        {
            ["sha256"] = payload.ContentHash,
            ["by"] = rec?.Actor ?? p.Engine.Options.Actor,
            ["at"] = rec?.At ?? ""
        };
    }
}
