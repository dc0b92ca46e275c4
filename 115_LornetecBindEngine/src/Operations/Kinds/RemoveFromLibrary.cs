using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// <summary>
/// Takes a document out of the library. Refused while the document is in a
/// bundle; when the caller asks for it to leave its bundles too, only
/// finalised bundles refuse.
/// </summary>
internal sealed class RemoveFromLibrary : OperationKind<OperationPayloadsRemoveFromLibrary>
{
    public override RefusalDto? Check(OperationCheck check, OperationPayloadsRemoveFromLibrary payload)
    {
        var using_ = check.Engine.BundlesUsing(MatterJson.Str(check.Target, "documentId") ?? "");

        // Only true narrows the check to finalised bundles. Null or false lets every bundle using
        // the document refuse.
        var bundles = payload.FromBundles == true
            ? using_.Where(b => MatterJson.Str(b, "state") == "finalised").ToList()
            : using_;

        if (bundles.Count <= 0)
        {
            return null;
        }
        // Bundle names are joined with commas, e.g. "A, B".
        return new RefusalDto
        {
            ReasonKey = "documentInBundle",
            Params = new Dictionary<string, object>
            {
                ["bundles"] = string.Join(", ", bundles.Select(b => MatterJson.Str(b, "name")))
            }
        };
    }

    public override void Project(Projection p, OperationPayloadsRemoveFromLibrary payload)
    {
        var library = MatterJson.Items(p.Matter, "library");
        // The list is copied first because removing items while enumerating the array would throw.
        // Every entry with the id is removed, duplicates included.
        foreach (var d in library.OfType<JsonObject>()
            .Where(d => MatterJson.Str(d, "id") == p.Op.DocumentId)
            .ToList())
        {
            library.Remove(d);
        }
    }
}
