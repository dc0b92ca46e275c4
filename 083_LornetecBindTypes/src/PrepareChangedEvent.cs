using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A preparation state change emitted during Auto-preparation.
/// </summary>
public sealed record PrepareChangedEvent
{
    /// <summary>
    /// The members marked required are always written. Every other member is dropped from the JSON
    /// when null, so a reader sees a missing field rather than null.
    /// </summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>
    /// The document version this event applies to.
    /// </summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    /// <summary>
    /// Because this is required, System.Text.Json rejects a payload that has no state, rather than
    /// reading it as the enum's zero value.
    /// </summary>
    [JsonPropertyName("state")]
    public required PreparationState State { get; init; }

    /// <summary>The current pipeline stage, present on <see cref="PreparationState.Preparing"/> events.</summary>
    [JsonPropertyName("stage")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DocumentPreparationStage? Stage { get; init; }

    /// <summary>The failure reason, present on <see cref="PreparationState.Failed"/> events.</summary>
    [JsonPropertyName("reason")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PrepareFailureReason? Reason { get; init; }

    /// <summary>The failing page, where known.</summary>
    [JsonPropertyName("page")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Page { get; init; }

    /// <summary>
    /// Whether a retry could succeed. <c>null</c> when not applicable.
    /// </summary>
    [JsonPropertyName("retryable")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Retryable { get; init; }

    /// <summary>Non-fatal warnings collected so far, present on <see cref="PreparationState.Ready"/> events.</summary>
    [JsonPropertyName("warnings")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<DocumentPreparationWarning>? Warnings { get; init; }

    /// <summary>
    /// Cumulative stage-weighted progress, present on <see cref="PreparationState.Preparing"/> events.
    /// </summary>
    [JsonPropertyName("progress")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DocumentPreparationProgressDto? Progress { get; init; }

    /// <summary>
    /// The evidence bundle's identity, present on <see cref="PreparationState.Ready"/> events.
    /// </summary>
    [JsonPropertyName("bundleId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? BundleId { get; init; }
}
