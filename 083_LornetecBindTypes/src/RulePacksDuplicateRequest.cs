using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Duplicate an existing pack under a new name.</summary>
public sealed record RulePacksDuplicateRequest
{
    /// <summary>Source pack id.</summary>
    [JsonPropertyName("rulePackId")]
    public required string RulePackId { get; init; }

    /// <summary>Name for the duplicated pack.</summary>
    [JsonPropertyName("name")]
    public required string Name { get; init; }
}
