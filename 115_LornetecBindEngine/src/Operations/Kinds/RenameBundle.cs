/*
 * Renames the payload's bundle. An unknown bundle id leaves the matter unchanged.
 */
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

internal sealed class RenameBundle : OperationKind<OperationPayloadsRenameBundle>
{
    public override void Project(Projection p, OperationPayloadsRenameBundle payload)
    {
        var bundle = MatterJson.Bundle(p.Matter, payload.BundleId);
        if (bundle != null) bundle["name"] = payload.Name;
    }
}
