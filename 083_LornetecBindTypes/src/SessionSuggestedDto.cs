using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Server-suggested session name and reference, populated by an operator on the
/// second pass of session naming. Lives at matter.sessions[].suggested as a
/// sibling of name/reference.
/// </summary>
public sealed record SessionSuggestedDto
{
    /// <summary>
    /// Required, so a suggestion without a name fails to deserialize; only reference may be absent.
    /// </summary>
    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("reference")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Reference { get; init; }
}
