/*
 * Holds an audience's required id and name, serialized under the JSON keys id and name.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record class BundleSummaryAudienceDto
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }
}
