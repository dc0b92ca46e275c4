using System.Linq;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>Removes any term whose text is this text.
/// No-op if not present.</summary>
internal sealed class RemoveMatterTerm : OperationKind<OperationPayloadsRemoveMatterTerm>
{
    public override void Project(Projection p, OperationPayloadsRemoveMatterTerm payload)
    {
        var terms = MatterJson.Items(p.Matter, "terms");
        // ToList snapshots the matches first because removing from the array while enumerating it
        // would fail; non-object items are never removed.
        foreach (var node in terms.OfType<System.Text.Json.Nodes.JsonObject>()
                                  .Where(t => MatterJson.Str(t, "text") == payload.Text).ToList())
            terms.Remove(node);
    }
}
