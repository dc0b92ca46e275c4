using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// The result of checking details edits before building — the problems found,
/// and the series the edits imply.
/// </summary>
public sealed record DetailsCheckDto
{
    /// <summary>
    /// Field-keyed problems found by the check.
    /// </summary>
    [JsonPropertyName("problems")]
    public required IReadOnlyList<DetailsProblemDto> Problems { get; init; }

    /// <summary>Series starts as implied by the edited values.</summary>
    [JsonPropertyName("series")]
    public required IReadOnlyList<SeriesFormatDto> Series { get; init; }
}
