using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A named party entry from metadata. <see cref="Role"/> is free text from the source (for example
/// <c>plaintiff</c>, <c>respondent</c>). <see cref="OwnSide"/> is extra context: whether the party
/// represents the same side as the instructing party (<see langword="true"/>), the opposing side
/// (<see langword="false"/>), or unknown when relationship cannot be inferred reliably
/// (<see langword="null"/>).
/// </summary>
public sealed record CaseParty
{
    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("role")]
    public required string Role { get; init; }

    /// <summary>True = same side as instructing party; false = opposite side; null = unknown or not inferable.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("ownSide")]
    public bool? OwnSide { get; init; }

    /// <summary>
    /// Like OwnSide, this key is left out of the JSON when null, so readers must treat a missing
    /// key as null. An empty string is still written.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("audienceId")]
    public string? AudienceId { get; init; }
}
