using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Request for a finalise preview.
/// </summary>
public sealed record FinalisePreviewRequest
{
    /// <summary>The bundle to preview the finalise against.</summary>
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    /// <summary>
    /// Optional note. Omitted when null.
    /// </summary>
    [JsonPropertyName("note")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Note { get; init; }
}
