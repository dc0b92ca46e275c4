/*
 * Wraps a full pattern for saving, with an optional basedOn string that is omitted from JSON when
 * null.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record PatternsSaveRequest
{
    [JsonPropertyName("basedOn"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? BasedOn { get; init; }

    [JsonPropertyName("pattern")]
    public required PatternDto Pattern { get; init; }
}
