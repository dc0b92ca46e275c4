using System.Text.Json.Nodes;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>An added source: its payload and the documents it brings in.</summary>
internal sealed record AddedSource(JsonObject Payload, IReadOnlyList<(string, JsonObject)> Documents);
