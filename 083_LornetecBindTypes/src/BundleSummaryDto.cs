/*
 * Describes one bundle for a summary view as an immutable JSON record. Required members must be
 * set when it is created. RevisionKind, LatestFinal and RedactedSinceFinal are optional, and each
 * is left out of the written JSON when it is null.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record class BundleSummaryDto
{
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("state")]
    public required BundleState State { get; init; }

    [JsonPropertyName("revisionKind")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RevisionKind? RevisionKind { get; init; }

    [JsonPropertyName("rulePackId")]
    public required string RulePackId { get; init; }

    [JsonPropertyName("rulePackName")]
    public required string RulePackName { get; init; }

    [JsonPropertyName("latestFinal")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? LatestFinal { get; init; }

    /// <summary>
    /// Being a non-nullable required int, pendingCount is always written, even when it is zero.
    /// </summary>
    [JsonPropertyName("pendingCount")]
    public required int PendingCount { get; init; }

    /// <summary>
    /// Nests a BundleSummaryAudienceDto object under the audience key.
    /// </summary>
    [JsonPropertyName("audience")]
    public required BundleSummaryAudienceDto Audience { get; init; }

    [JsonPropertyName("redactedSinceFinal")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RedactedSinceFinalDto? RedactedSinceFinal { get; init; }
}
