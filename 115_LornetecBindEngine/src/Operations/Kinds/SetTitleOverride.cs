/*
 * Writes the payload title onto the named entry through MatterJson.Put, and skips when there is no
 * bundle or no such entry.
 */
using System.Text.Json.Nodes;

using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>Sets or clears an entry's title override.</summary>
internal sealed class SetTitleOverride : OperationKind<OperationPayloadsSetTitleOverride>
{
    public override string EntryId(OperationPayloadsSetTitleOverride payload) => payload.EntryId;

    /// <summary>
    /// Batching keys on the entry id alone, so title edits to the same entry share a target.
    /// </summary>
    public override string? BatchTarget(OperationEngine engine, Op op, OperationPayloadsSetTitleOverride payload)
    => payload.EntryId;

    public override void Project(Projection p, OperationPayloadsSetTitleOverride payload)
    {
        var bundle = p.Bundle;
        if (bundle != null && Tree.FindEntry(bundle["root"]!.AsObject(), payload.EntryId) is
        { } node) MatterJson.Put(node, "title", payload.Title);
    }
}
