using System.Text.Json.Nodes;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>Upsert the tamper-evident intent finding for a document (latest replaces prior).</summary>
internal sealed record SourceFinding(string Kind, string DocumentId, JsonObject Payload)
{
    /// <summary>Appends of a kind are distinct; everything else dedups by kind+document+target.</summary>
    public string Key =>
        $"{Kind}|{DocumentId}|{MatterJson.Str(Payload["params"], "sha256") ?? MatterJson.Str(Payload["params"], "to")}";
}
