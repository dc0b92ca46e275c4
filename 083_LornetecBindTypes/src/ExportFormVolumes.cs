using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Documents grouped into output volumes, each kept under a limit in MB or in pages.
/// </summary>
public sealed record ExportFormVolumes : ExportForm
{
    /// <summary>
    /// MB or pages.
    /// </summary>
    [JsonPropertyName("limit")]
    public required ExportFormVolumesLimit Limit { get; init; }

    /// <summary>
    /// The MB cap.
    /// </summary>
    [JsonPropertyName("maxMb")]
    public required double MaxMb { get; init; }

    /// <summary>
    /// The page cap.
    /// </summary>
    [JsonPropertyName("maxPages")]
    public required int MaxPages { get; init; }
}
