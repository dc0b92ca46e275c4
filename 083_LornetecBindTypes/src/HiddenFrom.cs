/*
 * Pairs an optional from string with an optional also list of strings. Each is omitted from the
 * JSON when null, so a record with both unset serializes as {}.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
    public sealed record HiddenFrom
    {
        [JsonPropertyName("from")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? From { get; init; }

        [JsonPropertyName("also")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public IReadOnlyList<string>? Also { get; init; }
    }
}
