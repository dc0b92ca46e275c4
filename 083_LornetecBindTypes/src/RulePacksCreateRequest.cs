using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Create a new pack with the supplied name.</summary>
public sealed record RulePacksCreateRequest
{
    /// <summary>Display name; required and non-blank.</summary>
    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>Initial values; null sends authored defaults.</summary>
    [JsonPropertyName("values")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RulePackCreateValues? Values { get; init; }
}
