/*
 * Carries the single required patternId for a delete request.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record PatternsDeleteRequest
{
    [JsonPropertyName("patternId")]
    public required string PatternId { get; init; }
}
