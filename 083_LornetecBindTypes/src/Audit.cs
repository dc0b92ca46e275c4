/*
 * Defines immutable JSON shapes for audit data: one record per state transition in an operation's
 * history and one per redaction recorded during an operation. Both link to their operation through
 * an operationId string. Each property has an explicit JSON name, so the wire names do not depend
 * on the serializer's naming policy. Required members must be set when the record is created, and
 * nullable members are left out of the output when null rather than written as null.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>A state transition in an operation's history.</summary>
public sealed record AuditHistoryDto
{
    [JsonPropertyName("operationId")]
    public required string OperationId { get; init; }

    [JsonPropertyName("scope")]
    public required OperationScope Scope { get; init; }

    [JsonPropertyName("kind")]
    public required string Kind { get; init; }

    [JsonPropertyName("summary")]
    public required string Summary { get; init; }

    /// <summary>
    /// A transition need not point at a document or page, so both keys may be missing from the
    /// JSON, and readers should treat a missing key as null.
    /// </summary>
    [JsonPropertyName("documentId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? DocumentId { get; init; }

    [JsonPropertyName("page")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Page { get; init; }

    [JsonPropertyName("transition")]
    public required HistoryTransition Transition { get; init; }

    [JsonPropertyName("actor")]
    public required string Actor { get; init; }

    /// <summary>
    /// The timestamp is a plain string, and this type imposes or checks no format on it.
    /// </summary>
    [JsonPropertyName("at")]
    public required string At { get; init; }

    [JsonPropertyName("inFinal")]
    public required bool InFinal { get; init; }
}

/// <summary>A redaction recorded during an operation.</summary>
public sealed record AuditRedactionDto
{
    [JsonPropertyName("markId")]
    public required string MarkId { get; init; }

    [JsonPropertyName("operationId")]
    public required string OperationId { get; init; }

    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    [JsonPropertyName("entryId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? EntryId { get; init; }

    [JsonPropertyName("documentTitle")]
    public required string DocumentTitle { get; init; }

    /// <summary>
    /// Unlike the nullable page on the history record, a redaction always carries a page number.
    /// </summary>
    [JsonPropertyName("page")]
    public required int Page { get; init; }

    [JsonPropertyName("setName")]
    public required string SetName { get; init; }

    [JsonPropertyName("reasonName")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ReasonName { get; init; }

    [JsonPropertyName("origin")]
    public required Origin Origin { get; init; }

    [JsonPropertyName("criterionLabel")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? CriterionLabel { get; init; }

    /// <summary>
    /// A redaction may have no proposed part, which is then omitted, but its decided part is always
    /// required.
    /// </summary>
    [JsonPropertyName("proposed")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public AuditRedactionProposedDto? Proposed { get; init; }

    [JsonPropertyName("decided")]
    public required AuditRedactionDecidedDto Decided { get; init; }

    [JsonPropertyName("status")]
    public required AuditRedactionStatus Status { get; init; }
}
