using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Per-series index slots that used to be assigned at pairing time, recorded by
/// the id assignment step from SeriesUsePub_YYYYMMDD.json. <c>assigned</c> mirrors "SeriesX
/// Assignments" and <c>nextFree</c> is "SeriesX Next Free". The pairing CSVs
/// already carry concrete indexes, so this only matters for orders the pairing
/// never sees (satellite continuation rows) and as a consistency check.
/// </summary>
public sealed record SeriesUseDto
{
    [JsonPropertyName("seriesId")]
    public required string SeriesId { get; init; }

    /// <summary>
    /// Must be present when deserializing, though an empty list satisfies it.
    /// </summary>
    [JsonPropertyName("assigned")]
    public required IReadOnlyList<AssignedRangeDto> Assigned { get; init; }

    /// <summary>
    /// Required and never omitted, so zero is written rather than dropped.
    /// </summary>
    [JsonPropertyName("nextFree")]
    public required long NextFree { get; init; }
}
