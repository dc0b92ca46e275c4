using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Narrows the hits a query returns.
/// </summary>
public sealed record HitsQueryFilterDto
{
    /// <summary>The hits in any of these states.</summary>
    [JsonPropertyName("states")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<OperationState>? States { get; init; }

    /// <summary>The hits in this set.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("setId")]
    public string? SetId { get; init; }

    /// <summary>The hits in sets using this pattern.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("patternId")]
    public string? PatternId { get; init; }

    /// <summary>
    /// Only the hits matching this term.
    /// </summary>
    [JsonPropertyName("term")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Term { get; init; }

    /// <summary>Whether the instrument is flagged as low confidence, or not.</summary>
    [JsonPropertyName("lowConfidence")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? LowConfidence { get; init; }

    /// <summary>
    /// Carried hits when true; the group's own hits when false.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("carried")]
    public bool? Carried { get; init; }

    /// <summary>
    /// Whether to return previous hits, or not.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("previous")]
    public bool? Previous { get; init; }

    /// <summary>Hits in this document.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("documentId")]
    public string? DocumentId { get; init; }

    /// <summary>A text each hit must contain.</summary>
    [JsonPropertyName("text")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Text { get; init; }

    /// <summary>Hits at these positions.</summary>
    [JsonPropertyName("positions")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<HitPosition>? Positions { get; init; }

    /// <summary>
    /// Whether the hit has no decision, or not.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("undecided")]
    public bool? Undecided { get; init; }

    /// <summary>The group to limit hits to.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("group")]
    public string? Group { get; init; }
}
