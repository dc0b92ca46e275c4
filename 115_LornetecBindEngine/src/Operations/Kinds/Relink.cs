using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>
/// Points an unreachable document at a new location, and only that - the
/// identity, the hash and every version entry are unchanged. Clears the
/// missing-at-source flag.
/// </summary>
internal sealed class Relink : OperationKind<OperationPayloadsRelink>
{
    public override void Project(Projection p, OperationPayloadsRelink payload)
    {
        // A missing document makes this a no-op.
        if (p.Doc is not { } doc)
        {
            return;
        }

        doc["source"] = MatterJson.Node(payload.Ref);
        // The flag is set to false rather than removed.
        doc["missingAtSource"] = false;
    }
}
