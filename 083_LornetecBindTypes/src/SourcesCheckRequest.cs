/*
 * Request body whose optional sourceIds list is dropped when null, leaving an empty object.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record SourcesCheckRequest
{
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("sourceIds")]
    public IReadOnlyList<string>? SourceIds { get; init; }
}
