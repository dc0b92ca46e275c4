/*
 * JSON entry in SourceChangeDto.UsedIn naming a bundle and whether it is pinned.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record SourceChangeUsedInDto
{
    [JsonPropertyName("bundleName")]
    public required string BundleName { get; init; }

    [JsonPropertyName("pinned")]
    public required bool Pinned { get; init; }
}
