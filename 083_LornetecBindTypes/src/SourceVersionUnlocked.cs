/*
 * Holds three string fields, sha256, by and at, which must all be set and are always written.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record SourceVersionUnlocked
{
    [JsonPropertyName("sha256")]
    public required string Sha256 { get; init; }

    [JsonPropertyName("by")]
    public required string By { get; init; }

    [JsonPropertyName("at")]
    public required string At { get; init; }
}
