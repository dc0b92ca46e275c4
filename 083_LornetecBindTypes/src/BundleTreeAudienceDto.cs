/*
 * Holds an audience's id and name for a bundle tree, with the same JSON shape as
 * BundleSummaryAudienceDto.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record class BundleTreeAudienceDto
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }
}
