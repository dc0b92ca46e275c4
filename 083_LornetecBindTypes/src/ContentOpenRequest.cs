/*
 * JSON request that identifies content by its required sha256 string and name.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record ContentOpenRequest
{
    [JsonPropertyName("sha256")]
    public required string Sha256 { get; init; }
    [JsonPropertyName("name")]
    public required string Name { get; init; }
}
