/*
 * Projects an add-source operation. It builds the source object and records it under sources
 * unless the payload has leftWithSender. It then appends library documents carried in the op's
 * ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

internal sealed class AddSource : OperationKind<JsonObject>
{
    // Display names of the document management systems.
    private static readonly Dictionary<string, string> SystemNames = new()
    {
        ["imanage"] = "iManage", ["netdocuments"] = "NetDocuments", ["sharepoint"] = "SharePoint",
    };

    public override void Project(Projection p, JsonObject payload)
    {
        // ids[0] is the source id. Any later entries are JSON texts of library documents. The
        // factory here supplies only the source id.
        var ids = p.IdsFor(() => new[] { "src-" + p.Op.Id });
        // A files source keeps just its kind. Other kinds clone the whole payload, so the matter
        // gets its own node.
        var src = MatterJson.Str(payload, "kind") == "files" ? new JsonObject { ["kind"] = "files" } : payload.DeepClone().AsObject();
        src["id"] = ids[0];
        // Appends the system's display name: name "Main" with system "imanage" gives "Main
        // (iManage)". An unlisted system shows as given.
        if (MatterJson.Str(src, "kind") == "dmsWorkspace")
            src["name"] = MatterJson.Str(src, "name") + " (" + (SystemNames.GetValueOrDefault(MatterJson.Str(src, "system") ?? "") ?? MatterJson.Str(src, "system")) + ")";
        if (payload["leftWithSender"] == null) MatterJson.Items(p.Matter, "sources").Add(src);
        var library = MatterJson.Items(p.Matter, "library");
        // Holds the library ids from before the loop, so documents already there are skipped.
        var seen = new HashSet<string>(library.OfType<JsonObject>().Select(d => MatterJson.Str(d, "id")));
        foreach (var ev in ids.Skip(1))
        {
            var doc = JsonNode.Parse(ev)!.AsObject();
            if (!seen.Contains(MatterJson.Str(doc, "id")))
            {
                MatterJson.RecordAdoptedPages(doc);
                library.Add(doc);
            }
        }
    }
}
