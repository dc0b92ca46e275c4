/*
 * Carries four required integer counts about search coverage, each serialized under a fixed
 * camelCase JSON name.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record CoverageDto {
    /// <summary>
    /// Because these are required, System.Text.Json rejects a payload missing any count instead of
    /// defaulting it to zero.
    /// </summary>
    [JsonPropertyName("searched")]
    public required int Searched { get; init; }

    [JsonPropertyName("lowConfidence")]
    public required int LowConfidence { get; init; }

    [JsonPropertyName("noText")]
    public required int NoText { get; init; }

    [JsonPropertyName("sourceLayer")]
    public required int SourceLayer { get; init; }
}
