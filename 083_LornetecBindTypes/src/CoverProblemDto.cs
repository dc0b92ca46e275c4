/*
 * Describes one cover problem as three required strings: a code, the part it concerns and detail
 * text.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record CoverProblemDto {
    [JsonPropertyName("code")]
    public required string Code { get; init; }

    [JsonPropertyName("part")]
    public required string Part { get; init; }

    [JsonPropertyName("detail")]
    public required string Detail { get; init; }
}
