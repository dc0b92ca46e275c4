/*
 * Request record with a required from value and optional system and at fields that are omitted
 * when null.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record SourcesPickRequest
{
    /// <summary>
    /// Because this is required, every object initializer must set it.
    /// </summary>
    [JsonPropertyName("from")]
    public required SourcesPickRequestFrom From { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("system")]
    public DmsSystem? System { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("at")]
    public string? At { get; init; }
}
