/*
 * Defines the JSON shape of one hit record read and written through System.Text.Json, pairing each
 * property with a fixed camelCase wire name. Every object initializer must set all members marked
 * required. Each nullable member is left out of the output when it is null, so consumers must
 * treat a missing key as an absent value.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// As a record, two instances are equal when all their members are equal. The list members compare
/// by reference, so two hits holding equal but separate lists are not equal.
/// </summary>
public sealed record HitDto
{
    [JsonPropertyName("operationId")]
    public required string OperationId { get; init; }

    [JsonPropertyName("markId")]
    public required string MarkId { get; init; }

    [JsonPropertyName("groupId")]
    public required string GroupId { get; init; }

    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>
    /// Value-type members such as this one and Page are always written, even when they are zero,
    /// because only the nullable members carry the WhenWritingNull rule.
    /// </summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    [JsonPropertyName("documentTitle")]
    public required string DocumentTitle { get; init; }

    /// <summary>
    /// WhenWritingNull affects only output. When the JSON being read lacks this key, the property
    /// simply stays null.
    /// </summary>
    [JsonPropertyName("carried")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public MarkCarry? Carried { get; init; }

    [JsonPropertyName("previous")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PreviousDecisionDto? Previous { get; init; }

    [JsonPropertyName("page")]
    public required int Page { get; init; }

    [JsonPropertyName("snippet")]
    public required string Snippet { get; init; }

    [JsonPropertyName("criterion")]
    public required string Criterion { get; init; }

    [JsonPropertyName("criterionLabel")]
    public required string CriterionLabel { get; init; }

    [JsonPropertyName("origin")]
    public required Origin Origin { get; init; }

    [JsonPropertyName("state")]
    public required OperationState State { get; init; }

    [JsonPropertyName("redactionSetId")]
    public required string RedactionSetId { get; init; }

    [JsonPropertyName("redactionSetName")]
    public required string RedactionSetName { get; init; }

    [JsonPropertyName("reasonCode")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ReasonCode { get; init; }

    [JsonPropertyName("reasonName")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ReasonName { get; init; }

    /// <summary>
    /// Only null is skipped, so a confidence of 0.0 still appears in the JSON.
    /// </summary>
    [JsonPropertyName("ocrConfidence")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public double? OcrConfidence { get; init; }

    [JsonPropertyName("position")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public HitPosition? Position { get; init; }

    /// <summary>Absent when no word-bounded match window is known.</summary>
    [JsonPropertyName("text")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Text { get; init; }

    [JsonPropertyName("group")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public NameGroupRef? Group { get; init; }

    [JsonPropertyName("decisionGroup")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? DecisionGroup { get; init; }

    /// <summary>
    /// A null list is omitted, but an empty list is still written as [], so null and empty stay
    /// distinguishable on the wire.
    /// </summary>
    [JsonPropertyName("inTitles")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<TitleHitDto>? InTitles { get; init; }

    [JsonPropertyName("segments")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<HitSegmentDto>? Segments { get; init; }

    [JsonPropertyName("hiddenIn")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<BundleRefDto>? HiddenIn { get; init; }

    [JsonPropertyName("shownIn")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<BundleRefDto>? ShownIn { get; init; }

    [JsonPropertyName("notFor")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public HitNotForDto? NotFor { get; init; }
}
