/*
 * One JSON concordance row pairing From and To values for an entry title, with an optional Kind
 * that is omitted from output when null.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record ConcordanceRowDto
{
    [JsonPropertyName("entryTitle")]
    public required string EntryTitle { get; init; }
    [JsonPropertyName("from")]
    public required string From { get; init; }
    [JsonPropertyName("to")]
    public required string To { get; init; }
    [JsonPropertyName("kind")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Kind { get; init; }
}
