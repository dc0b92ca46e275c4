using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>The reader's carry-forward — the choice they last made about this spot — so their next decision can open on it.</summary>
public sealed record PreviousDecisionDto
{
    /// <summary>What they last chose for this spot.</summary>
    [JsonPropertyName("state")]
    public required PreviousDecision State { get; init; }

    /// <summary>The spot's version at the time of that choice.</summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    /// <summary>The text the choice covered — carried only when that text is now gone.</summary>
    [JsonPropertyName("coveredText"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? CoveredText { get; init; }
}
