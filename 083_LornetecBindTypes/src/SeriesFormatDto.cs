using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One numbering series' default prefix, pattern, an example token, its start
/// value, and the lowest unclaimed number to use as a default.
/// </summary>
public sealed record SeriesFormatDto
{
    /// <summary>
    /// Id of the numbering series.
    /// </summary>
    [JsonPropertyName("seriesId")]
    required public string SeriesId { get; init; }

    /// <summary>
    /// The series' default prefix.
    /// </summary>
    [JsonPropertyName("defaultPrefix")]
    required public string DefaultPrefix { get; init; }

    /// <summary>
    /// How the series' sections are numbered.
    /// </summary>
    [JsonPropertyName("pattern")]
    required public string Pattern { get; init; }

    /// <summary>
    /// The series' rendered example token under the start and pattern entered.
    /// </summary>
    [JsonPropertyName("example")]
    required public string Example { get; init; }

    /// <summary>
    /// The series' start value as entered.
    /// </summary>
    [JsonPropertyName("start")]
    required public string Start { get; init; }

    /// <summary>
    /// The lowest counter value, rendered alone, that no series entry holds yet.
    /// </summary>
    [JsonPropertyName("nextFree")]
    required public string NextFree { get; init; }
}
