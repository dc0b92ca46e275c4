using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>One of a rule pack's top-level sections.</summary>
public sealed record RulePackSection
{
    /// <summary>Stable section identifier (e.g. "terms", "assignment-types").</summary>
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    /// <summary>Display heading.</summary>
    [JsonPropertyName("title")]
    public required string Title { get; init; }
}
