using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>A field-keyed problem from a details check.</summary>
public sealed record DetailsProblemDto
{
    /// <summary>The field the problem is about.</summary>
    [JsonPropertyName("field")]
    public required string Field { get; init; }

    /// <summary>Machine-readable problem key.</summary>
    [JsonPropertyName("key")]
    public required DetailsProblemKey Key { get; init; }

    /// <summary>Raw substitution values for the wording.</summary>
    [JsonPropertyName("params")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, object>? Params { get; init; }
}
