/*
 * Pairs a source id with the JobErrorKey reported for it, under JSON keys sourceId and errorKey.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record class BundleRowSourceCheckDto
{
    [JsonPropertyName("sourceId")]
    public required string SourceId { get; init; }

    [JsonPropertyName("errorKey")]
    public required JobErrorKey ErrorKey { get; init; }
}
