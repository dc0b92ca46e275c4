/*
 * Request body holding only a required bundleId string.
 */
using System.Text.Json.Serialization;
namespace Lornetec.Bind.Types;

public sealed record BundleValidateRequest
{
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }
}
