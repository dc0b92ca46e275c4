/*
 * Carries the results of finalising and exporting as init-only records for JSON. FinaliseResultDto
 * holds one final, with a list of FinaliseResultOutputDto rows, one per output file.
 * AuditExportDto holds one export of a final. Every required property must be set when a record is
 * built, and a null in any optional property drops its key from the written JSON instead of
 * writing null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>The outcome of a committed final: its number, outputs and who made it when.</summary>
public sealed record FinaliseResultDto
{
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    [JsonPropertyName("finalNumber")]
    public required int FinalNumber { get; init; }

    /// <summary>
    /// Record equality compares this list by reference, not element by element, so two results
    /// holding equal outputs in separate lists are not equal.
    /// </summary>
    [JsonPropertyName("outputs")]
    public required IReadOnlyList<FinaliseResultOutputDto> Outputs { get; init; }

    [JsonPropertyName("identifiers")]
    public required IReadOnlyList<IdentifierRowDto> Identifiers { get; init; }

    [JsonPropertyName("by")]
    public required string By { get; init; }

    [JsonPropertyName("at")]
    public required string At { get; init; }

    [JsonPropertyName("note")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Note { get; init; }
}

public sealed record FinaliseResultOutputDto
{
    [JsonPropertyName("kind")]
    public required OutputKind Kind { get; init; }

    [JsonPropertyName("fileName")]
    public required string FileName { get; init; }

    [JsonPropertyName("sha256")]
    public required string Sha256 { get; init; }

    [JsonPropertyName("pages")]
    public required int Pages { get; init; }
}

/// <summary>One export of a final, as the audit report lists it.</summary>
public sealed record AuditExportDto
{
    [JsonPropertyName("exportId")]
    public required string ExportId { get; init; }

    [JsonPropertyName("recordId")]
    public required string RecordId { get; init; }

    /// <summary>
    /// Optional here, though required on FinaliseResultDto: a null FinalNumber writes no
    /// "finalNumber" key, while 3 writes "finalNumber": 3.
    /// </summary>
    [JsonPropertyName("finalNumber")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? FinalNumber { get; init; }

    [JsonPropertyName("by")]
    public required string By { get; init; }

    [JsonPropertyName("at")]
    public required string At { get; init; }

    [JsonPropertyName("destination")]
    public required string Destination { get; init; }

    [JsonPropertyName("recipients")]
    public required IReadOnlyList<string> Recipients { get; init; }

    /// <summary>
    /// A null SentTo is left out of the JSON, but an empty list is still written as [].
    /// </summary>
    [JsonPropertyName("sentTo")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<SentToDto>? SentTo { get; init; }

    /// <summary>How many files the export wrote.</summary>
    [JsonPropertyName("files")]
    public required int Files { get; init; }

    [JsonPropertyName("form")]
    public required AuditExportForm Form { get; init; }

    [JsonPropertyName("watermark")]
    public required AuditExportWatermark Watermark { get; init; }

    [JsonPropertyName("includeManifest")]
    public required bool IncludeManifest { get; init; }

    [JsonPropertyName("includeAudit")]
    public required bool IncludeAudit { get; init; }
}
