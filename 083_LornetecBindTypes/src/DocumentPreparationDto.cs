namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>
/// The result of <c>POST /bind/{cid}/v1/documents/prepare</c> — whether the live document is
/// prepared on this engine for this exact source version, plus structured diagnostics when it
/// is not. Prepare failure is data, never an error envelope.
/// </summary>
public sealed record class DocumentPreparationDto
{
    /// <summary>
    /// The document this preparation result describes.
    /// </summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>
    /// The state below holds only for this source version, so compare it with the version the
    /// client holds before acting on it.
    /// </summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    /// <summary>
    /// Decides which optional fields apply: Stage and Progress while Preparing; Reason, Page and
    /// Retryable while Failed.
    /// </summary>
    [JsonPropertyName("state")]
    public required PreparationState State { get; init; }

    /// <summary>Set while <see cref="State"/> is <see cref="PreparationState.Preparing"/>.</summary>
    [JsonPropertyName("stage")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DocumentPreparationStage? Stage { get; init; }

    /// <summary>Set while <see cref="State"/> is <see cref="PreparationState.Failed"/>.</summary>
    [JsonPropertyName("reason")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PrepareFailureReason? Reason { get; init; }

    /// <summary>One-based failing page, when <see cref="Reason"/> localizes to a page.</summary>
    [JsonPropertyName("page")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Page { get; init; }

    /// <summary>Whether retrying might succeed; meaningful while <see cref="State"/> is <see cref="PreparationState.Failed"/>.</summary>
    [JsonPropertyName("retryable")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Retryable { get; init; }

    /// <summary>
    /// Omitted when null. An empty list is non-null and still written as [], so a missing list and
    /// an empty one are not the same on the wire.
    /// </summary>
    [JsonPropertyName("warnings")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<DocumentPreparationWarning>? Warnings { get; init; }
    
    /// <summary>Optional live progress while <see cref="State"/> is <see cref="PreparationState.Preparing"/>.</summary>
    [JsonPropertyName("progress")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DocumentPreparationProgressDto? Progress { get; init; }
};
