using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One row in SeriesBookPairStart.csv. The provider uses this to split an
/// order into per-book pairing jobs: prefix and start become the codeStart, the
/// submission name becomes the default session prefix (unless the order's
/// sessionPrefix overrode it), and submission order drives file matching. The
/// last row of a series is the order's main book; all earlier rows are pre-collated
/// satellite jobs.
///
/// continuesAfter and party are optional per-row pairing knobs:
/// continuesAfter names the satellite to offset from, party pins the PartyID.
/// </summary>
public sealed record SeriesStart
{
    [JsonPropertyName("seriesId")]
    public required string SeriesId { get; init; }

    /// <summary>
    /// Like the other optional fields here, a null prefix is left out of the JSON rather than
    /// written as null.
    /// </summary>
    [JsonPropertyName("prefix")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Prefix { get; init; }

    /// <summary>
    /// Required, so System.Text.Json rejects a row without start; being a long, it is always
    /// written, even when zero.
    /// </summary>
    [JsonPropertyName("start")]
    public required long Start { get; init; }

    [JsonPropertyName("continuesAfter")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ContinuesAfter { get; init; }

    [JsonPropertyName("submission")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Submission { get; init; }

    [JsonPropertyName("party")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Party { get; init; }
}
