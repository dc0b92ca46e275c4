/*
 * Request naming a bundle by id; Since is left out of the JSON only when null.
 */
using System.Text.Json.Serialization;
namespace Lornetec.Bind.Types;

public sealed record BundleTreeRequest
{
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    [JsonPropertyName("since")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Since { get; init; }
}
