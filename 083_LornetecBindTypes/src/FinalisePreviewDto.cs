using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Result of a finalise preview (a dry run of finalising a bundle).
/// Null values are omitted where marked.
/// </summary>
public sealed record FinalisePreviewDto
{
    /// <summary>The bundle the preview is for.</summary>
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    /// <summary>
    /// The final publication number this edition would have been assigned.
    /// </summary>
    [JsonPropertyName("finalNumber")]
    public required int FinalNumber { get; init; }

    /// <summary>
    /// The edition's effective numbering snapshot.
    /// </summary>
    [JsonPropertyName("numbering")]
    public required NumberingDto Numbering { get; init; }

    /// <summary>
    /// The index rows that would ship in this edition.
    /// </summary>
    [JsonPropertyName("index")]
    public required IReadOnlyList<IndexRowDto> Index { get; init; }

    /// <summary>
    /// The audience the preview was computed for.
    /// </summary>
    [JsonPropertyName("audience")]
    public required FinalisePreviewAudienceDto Audience { get; init; }

    /// <summary>
    /// The configured sets that would be applied, by name.
    /// </summary>
    [JsonPropertyName("setsApplied")]
    public required IReadOnlyList<string> SetsApplied { get; init; }

    /// <summary>
    /// The configured sets that would not be applied, by name.
    /// </summary>
    [JsonPropertyName("setsNotApplied")]
    public required IReadOnlyList<string> SetsNotApplied { get; init; }

    /// <summary>
    /// The verification result. Omitted when null.
    /// </summary>
    [JsonPropertyName("verification")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public VerificationDto? Verification { get; init; }

    /// <summary>
    /// The changes that would stay pending after the flow.
    /// </summary>
    [JsonPropertyName("pendingLeft")]
    public required IReadOnlyList<ChangeItemDto> PendingLeft { get; init; }

    /// <summary>
    /// The validation report.
    /// </summary>
    [JsonPropertyName("validation")]
    public required ValidationReportDto Validation { get; init; }

    /// <summary>
    /// Which output kinds a publish of this edition would produce.
    /// </summary>
    [JsonPropertyName("outputs")]
    public required IReadOnlyList<OutputKind> Outputs { get; init; }

    /// <summary>
    /// The start of an adopted supplement series. Omitted when null.
    /// </summary>
    [JsonPropertyName("supplementSeriesStart")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? SupplementSeriesStart { get; init; }

    /// <summary>
    /// What changed since the previous edition. Omitted when null.
    /// </summary>
    [JsonPropertyName("changes")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ChangesDto? Changes { get; init; }

    /// <summary>
    /// The resolved page limit. Omitted when null.
    /// </summary>
    [JsonPropertyName("pageLimit")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? PageLimit { get; init; }

    /// <summary>
    /// The documents without an extractable text layer.
    /// </summary>
    [JsonPropertyName("notSearchable")]
    public required IReadOnlyList<TextLayerNotSearchableDto> NotSearchable { get; init; }

    /// <summary>
    /// The entries that would be excluded, each with its reason.
    /// </summary>
    [JsonPropertyName("excluded")]
    public required IReadOnlyList<FinalisePreviewExcludedDto> Excluded { get; init; }

    /// <summary>
    /// True when the flow would not commit.
    /// </summary>
    [JsonPropertyName("blocked")]
    public required bool Blocked { get; init; }
}
