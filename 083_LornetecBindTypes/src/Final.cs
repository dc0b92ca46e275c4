using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One entry of a finalisation (<c>Bind/08_Final/NN/meta.json</c>).
/// Optional fields (<c>note</c>, <c>coverPages</c>, <c>rulePack</c>,
/// <c>fileNamePattern</c>, <c>ocrTextLayer</c>, <c>seriesNames</c>, <c>details</c>,
/// <c>txId</c>, <c>verification</c>) are omitted when absent (never
/// written as <c>null</c>).
/// </summary>
public sealed record Final
{
    [JsonPropertyName("number")]
    public required int Number { get; init; }

    /// <summary>
    /// Kept as a string, so the timestamp text round-trips exactly as stored; nothing here parses
    /// or checks its format.
    /// </summary>
    [JsonPropertyName("finalisedAt")]
    public required string FinalisedAt { get; init; }

    [JsonPropertyName("finalisedBy")]
    public required string FinalisedBy { get; init; }

    [JsonPropertyName("note")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Note { get; init; }

    [JsonPropertyName("pageCount")]
    public required int PageCount { get; init; }

    [JsonPropertyName("coverPages")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? CoverPages { get; init; }

    /// <summary>
    /// As a required member, a missing key makes deserialization fail. An empty list is written as
    /// [] rather than omitted, and the same holds for the other required lists and maps.
    /// </summary>
    [JsonPropertyName("appliedOperationIds")]
    public required IReadOnlyList<string> AppliedOperationIds { get; init; }

    [JsonPropertyName("contentHashes")]
    public required IReadOnlyDictionary<string, string> ContentHashes { get; init; }

    [JsonPropertyName("audienceId")]
    public required string AudienceId { get; init; }

    /// <summary>
    /// Omitted when null, as with the fields listed in the summary.
    /// </summary>
    [JsonPropertyName("audienceName")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? AudienceName { get; init; }

    /// <summary>
    /// Human-readable list of the resolved audiences of the finalised layer.
    /// </summary>
    [JsonPropertyName("audienceList")]
    public required string AudienceList { get; init; }

    [JsonPropertyName("redactionSetIds")]
    public required IReadOnlyList<string> RedactionSetIds { get; init; }

    /// <summary>
    /// Required yet nullable and with no ignore condition: unlike the optional fields,
    /// rulePackVersion is always written, as null when there is no version, and a document lacking
    /// the key fails to deserialize.
    /// </summary>
    [JsonPropertyName("rulePackVersion")]
    public required string? RulePackVersion { get; init; }

    /// <summary>
    /// Snapshot metadata of the imported rule pack this finalisation was produced
    /// under; omitted when absent.
    /// </summary>
    [JsonPropertyName("rulePack")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public FinalisedRulePack? RulePack { get; init; }

    [JsonPropertyName("fileNamePattern")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? FileNamePattern { get; init; }

    [JsonPropertyName("ocrTextLayer")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public TextLayerPolicy? OcrTextLayer { get; init; }

    /// <summary>The bundle's per-series numbering names — <c>seriesId → name</c> —
    /// for the <see cref="NumberingSnapshot"/> rows (omitted when null).</summary>
    [JsonPropertyName("seriesNames")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, string>? SeriesNames { get; init; }

    [JsonPropertyName("templateVersions")]
    public required IReadOnlyDictionary<string, string> TemplateVersions { get; init; }

    /// <summary>
    /// Written even when empty, while seriesNames, which gives these rows' series their names, can
    /// be omitted.
    /// </summary>
    [JsonPropertyName("numberingSnapshot")]
    public required IReadOnlyList<NumberingSnapshotRow> NumberingSnapshot { get; init; }

    [JsonPropertyName("outputs")]
    public required IReadOnlyList<FinalOutput> Outputs { get; init; }

    [JsonPropertyName("details")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DetailsShown? Details { get; init; }

    [JsonPropertyName("txId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? TxId { get; init; }

    [JsonPropertyName("verification")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public VerificationDto? Verification { get; init; }

    // Warnings acknowledged at commit; omitted when absent.
    [JsonPropertyName("acknowledgedWarnings")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<ValidationIssueDto>? AcknowledgedWarnings { get; init; }
}
