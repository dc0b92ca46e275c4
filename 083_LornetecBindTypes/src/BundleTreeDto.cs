/*
 * Defines the JSON shape of a bundle tree: required members must be set when the record is built,
 * and each nullable member is left out of serialised output when null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
namespace Lornetec.Bind.Types;

public sealed record BundleTreeDto
{
    [JsonPropertyName("revision")]
    public required int Revision { get; init; }

    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    [JsonPropertyName("state")]
    public required BundleState State { get; init; }

    [JsonPropertyName("revisionKind")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RevisionKind? RevisionKind { get; init; }

    /// <summary>
    /// Only null is dropped, so a value of 0 is still written as a key.
    /// </summary>
    [JsonPropertyName("forFinal")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? ForFinal { get; init; }

    [JsonPropertyName("pendingCount")]
    public required int PendingCount { get; init; }

    /// <summary>
    /// Gives three states on the wire: key absent when null, otherwise true or false. Rederiving
    /// below works the same way.
    /// </summary>
    [JsonPropertyName("unsearched")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Unsearched { get; init; }

    [JsonPropertyName("rederiving")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Rederiving { get; init; }

    [JsonPropertyName("totalPages")]
    public required int TotalPages { get; init; }

    [JsonPropertyName("audience")]
    public required BundleTreeAudienceDto Audience { get; init; }

    [JsonPropertyName("redactedSinceFinal")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RedactedSinceFinalDto? RedactedSinceFinal { get; init; }

    [JsonPropertyName("latestFinal")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public FinaliseResultDto? LatestFinal { get; init; }

    /// <summary>
    /// Record equality compares this list by reference, so two DTOs holding equal rows in different
    /// list instances are not equal.
    /// </summary>
    [JsonPropertyName("rows")]
    public required IReadOnlyList<BundleRowDto> Rows { get; init; }

    /// <summary>
    /// Null omits the key entirely, whereas an empty list is still written as an empty array.
    /// </summary>
    [JsonPropertyName("removedIds")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? RemovedIds { get; init; }

    [JsonPropertyName("revisionChanges")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public BundleTreeRevisionChangesDto? RevisionChanges { get; init; }
}
