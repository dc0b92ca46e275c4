using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>Identifies the rule pack that produced a piece of state or a comparison result.</summary>
public sealed record RulePackRefDto
{
    /// <summary>Stable pack identifier (e.g. "com.example.standards").</summary>
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    /// <summary>Pack version the engine loaded.</summary>
    [JsonPropertyName("version")]
    public required string Version { get; init; }

    /// <summary>Human-readable pack display name.</summary>
    [JsonPropertyName("name")]
    public required string Name { get; init; }
}
