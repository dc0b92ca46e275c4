using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Preview request. Identifies the bundle to read the preview from.
/// </summary>
public sealed record GeneratePreviewRequest
{
    /// <summary>
    /// Required: deserialization throws when the bundleId key is absent.
    /// </summary>
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }
}
