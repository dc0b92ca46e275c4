using System.Collections.Generic;
using System.Text.Json.Serialization;


namespace Lornetec.Bind.Types;

/// <summary>
/// Selection criteria for a bulk transition. Each supplied field narrows the selected operations.
/// </summary>
public sealed record BulkCriteria
{
    /// <summary>
    /// Narrow to operations in the match group with this id.
    /// </summary>
    [JsonPropertyName("groupId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? GroupId { get; init; }

    /// <summary>
    /// Narrow to operations whose matched term has this pattern id.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("patternId")]
    public string? PatternId { get; init; }

    /// <summary>
    /// Narrow to operations matched by this term.
    /// </summary>
    [JsonPropertyName("term")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Term { get; init; }

    /// <summary>
    /// Narrow to operations in the set with this id.
    /// </summary>
    [JsonPropertyName("setId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? SetId { get; init; }

    /// <summary>
    /// Narrow to operations on this page.
    /// </summary>
    [JsonPropertyName("page")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Page { get; init; }

    /// <summary>
    /// Narrow to operations in the document with this id.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("documentId")]
    public string? DocumentId { get; init; }

    /// <summary>
    /// Narrow to operations in the section with this id.
    /// </summary>
    [JsonPropertyName("sectionId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? SectionId { get; init; }

    /// <summary>
    /// Narrow to operations in this state.
    /// </summary>
    [JsonPropertyName("state")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public OperationState? State { get; init; }

    /// <summary>
    /// Narrow to operations whose previous decision is this value.
    /// </summary>
    [JsonPropertyName("previous")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PreviousDecision? Previous { get; init; }

    /// <summary>
    /// Narrow to operations matching this text.
    /// </summary>
    [JsonPropertyName("text")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Text { get; init; }

    /// <summary>
    /// Narrow to operations at any of these positions.
    /// </summary>
    [JsonPropertyName("positions")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<HitPosition>? Positions { get; init; }

    /// <summary>
    /// Narrow to operations that are undecided.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("undecided")]
    public bool? Undecided { get; init; }

    /// <summary>
    /// Narrow to the operations with these ids.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("operationIds")]
    public IReadOnlyList<string>? OperationIds { get; init; }

    /// <summary>
    /// Narrow to operations carrying this text-group label.
    /// </summary>
    [JsonPropertyName("group")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Group { get; init; }

    /// <summary>
    /// Document-scope override for the selection.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("reach")]
    public Reach? Reach { get; init; }
}
