using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

///<summary>
/// One sealed or redacted manifest output summary.
///</summary>
public sealed record ManifestOutputDto
{
    ///<summary>
    /// Sealed output kind.
    ///</summary>
    [JsonPropertyName("kind")]
    public required OutputKind Kind { get; init; }

    ///<summary>
    /// Output artifact file name.
    ///</summary>
    [JsonPropertyName("fileName")]
    public required string FileName { get; init; }

    ///<summary>
    /// Lowercase hex SHA-256 of the output artifact.
    ///</summary>
    [JsonPropertyName("sha256")]
    public required string Sha256 { get; init; }

    ///<summary>
    /// Output page count.
    ///</summary>
    [JsonPropertyName("pages")]
    public required int Pages { get; init; }
}
///<summary>
/// Redaction set summary carried by the manifest.
///</summary>
public sealed record ManifestRedactionSetsDto
{
    ///<summary>
    /// Applied redaction set ids.
    ///</summary>
    [JsonPropertyName("applied")]
    public required IReadOnlyList<string> Applied { get; init; }

    ///<summary>
    /// Not-applied redaction set ids.
    ///</summary>
    [JsonPropertyName("notApplied")]
    public required IReadOnlyList<string> NotApplied { get; init; }
}
///<summary>
/// Canonical `lornetec.bind.marks.v1` mark item.
///</summary>
public sealed record Mark
{
    ///<summary>
    /// Stable mark id.
    ///</summary>
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    ///<summary>
    /// Lornetec document id.
    ///</summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    ///<summary>
    /// Source version used for matching.
    ///</summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    ///<summary>
    /// Sealed mark kind.
    ///</summary>
    [JsonPropertyName("kind")]
    public required MarkKind Kind { get; init; }

    ///<summary>
    /// Deterministic matcher or caller origin.
    ///</summary>
    [JsonPropertyName("origin")]
    public required Origin Origin { get; init; }

    ///<summary>
    /// Geometric shape of the mark.
    ///</summary>
    [JsonPropertyName("shape")]
    public required MarkShape Shape { get; init; }

    ///<summary>
    /// Anchor kind, required for rect marks.
    ///</summary>
    [JsonPropertyName("anchor")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public MarkAnchor? Anchor { get; init; }

    ///<summary>
    /// One-based page number, required for rect marks.
    ///</summary>
    [JsonPropertyName("page")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Page { get; init; }

    ///<summary>
    /// Source ordering or focused view where populated.
    ///</summary>
    [JsonPropertyName("criterion")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Criterion { get; init; }

    ///<summary>
    /// Covered primary mark ids for derived marks.
    ///</summary>
    [JsonPropertyName("covers")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? Covers { get; init; }

    ///<summary>
    /// Whether the mark intersects the active help region.
    ///</summary>
    [JsonPropertyName("position")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public HitPosition? Position { get; init; }

    ///<summary>
    /// Transaction-derived text, never fetched by Bind.
    ///</summary>
    [JsonPropertyName("text")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Text { get; init; }

    ///<summary>
    /// Person/name grouping, only for supported name kinds.
    ///</summary>
    [JsonPropertyName("group")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public NameGroupRef? Group { get; init; }

    ///<summary>
    /// Reason code, required when Kind is `redact`.
    ///</summary>
    [JsonPropertyName("reasonCode")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ReasonCode { get; init; }

    ///<summary>
    /// Redaction set id, required when Kind is `redact`.
    ///</summary>
    [JsonPropertyName("redactionSetId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? RedactionSetId { get; init; }

    ///<summary>
    /// Non-rect hit target, required on non-rect marks.
    ///</summary>
    [JsonPropertyName("object")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public MarkObject? Object { get; init; }
}
