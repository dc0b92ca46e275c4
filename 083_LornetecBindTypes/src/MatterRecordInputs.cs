using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

#pragma warning disable CL0002
/// <summary>
/// Snapshot of what one sealed bundle issue was built from, so the issue can be reproduced without
/// reading current state. Every member is required, so System.Text.Json rejects a payload that
/// lacks any of them. An empty list, an empty dictionary or an empty string still passes. Record
/// equality compares the list and dictionary members by reference, so two receipts read separately
/// with identical contents are not Equal.
/// </summary>
public sealed record MatterRecordInputs
{
    /// <summary>Audience name — the privilege-log counterparty column.</summary>
    [JsonPropertyName("audienceList")]
    public required string AudienceList { get; init; }


    /// <summary>
    /// Snapshot: every event that shaped the bundle, applied in array order on read.
    /// </summary>
    [JsonPropertyName("appliedOperationIds")]
    public required IReadOnlyList<string> AppliedOperationIds { get; init; }


    /// <summary>
    /// Snapshot: per-document content hash of the post-rule working copy.
    /// </summary>
    [JsonPropertyName("contentHashes")]
    public required IReadOnlyDictionary<string, string> ContentHashes { get; init; }


    /// <summary>
    /// Snapshot: bundle numbering references at seal time, so a render reproduces
    /// the seal instead of reading mutable numbering state.
    /// </summary>
    [JsonPropertyName("numberingSnapshot")]
    public required IReadOnlyList<NumberingSnapshotRow> NumberingSnapshot { get; init; }


    /// <summary>
    /// Snapshot: total pages across the bundle.
    /// </summary>
    [JsonPropertyName("pageCount")]
    public required int PageCount { get; init; }


    /// <summary>
    /// Snapshot: rule-pack version pair (pack id + pack version).
    /// </summary>
    [JsonPropertyName("rulePackVersion")]
    public required string RulePackVersion { get; init; }


    /// <summary>Audience id this receipt was sealed for.</summary>
    [JsonPropertyName("audienceId")]
    public required string AudienceId { get; init; }


    /// <summary>
    /// Snapshot: applied redaction set ids — identity, never reasons (privilege).
    /// </summary>
    [JsonPropertyName("redactionSetIds")]
    public required IReadOnlyList<string> RedactionSetIds { get; init; }


    /// <summary>Named bundle label.</summary>
    [JsonPropertyName("bundleName")]
    public required string BundleName { get; init; }


    /// <summary>Snapshot: rule-pack provenance (id half of the version pair).</summary>
    [JsonPropertyName("rulePackId")]
    public required string RulePackId { get; init; }


    /// <summary>
    /// Bundle membership by title: one entry per issued document, in issue order.
    /// </summary>
    [JsonPropertyName("entries")]
    public required IReadOnlyList<Entry> Entries { get; init; }


    /// <summary>Snapshot: doc id → document title at issue (privilege-log context).</summary>
    [JsonPropertyName("documentTitles")]
    public required IReadOnlyDictionary<string, string> DocumentTitles { get; init; }
}
#pragma warning restore
