using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// The DTO that is accepted by the ‘create bundle’ endpoint.
/// </summary>
public sealed record NewBundleDto
{
    /// <summary>
    /// The name of the bundle. If not provided, the name of
    /// the seed file is used as the name of the new bundle.
    /// </summary>
    [JsonPropertyName("name")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Name { get; init; }

    /// <summary>
    /// The ID of the rule pack to use, e.g. <c>uk_standard</c>.
    /// When <see cref="RulePack"/> override is provided,
    /// this is used only as a label for the overriden rule pack.
    /// </summary>
    [JsonPropertyName("rulePackId")]
    public required string RulePackId { get; init; }

    /// <summary>
    /// An optional rule pack override (e.g. user-specific tweaks).
    /// </summary>
    [JsonPropertyName("rulePack")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RulePack? RulePack { get; init; }

    /// <summary>
    /// Optional per-bundle override of the series constraints
    /// (e.g. DG, H, SB, arbitrary number ranges).
    /// </summary>
    [JsonPropertyName("series")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<SeriesStart>? Series { get; init; }

    /// <summary>
    /// When a dynamically filtered audience is set on a rule pack,
    /// this is the ID of the selected audience.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("audienceId")]
    public string? AudienceId { get; init; }

    /// <summary>
    /// An example: "Case No: 11111111111 – Band 5".
    /// The band indicator is a constant string placed at
    /// the end of the title even when no documents were
    /// bound yet (e.g. no hearing was scheduled).
    /// </summary>
    [JsonPropertyName("title")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Title { get; init; }

    /// <summary>
    /// Date test: In the pre-read bundle format, the hearing
    /// type must always be set (default: TBC).
    /// </summary>
    [JsonPropertyName("hearing")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public NewBundleHearingDto? Hearing { get; init; }

    /// <summary>
    /// An object representing the seed file.
    /// </summary>
    [JsonPropertyName("seed")]
    public required NewBundleSeed Seed { get; init; }

    /// <summary>
    /// An array of documents to use for bundle-filling.
    /// May or may not include the seed file itself.
    /// </summary>
    [JsonPropertyName("fill")]
    public required IReadOnlyList<NewBundleFillDto> Fill { get; init; }
}

/// <summary>
/// The <c>fill</c> DTO.
/// </summary>
public sealed record NewBundleFillDto
{
    /// <summary>
    /// Because this is marked required, System.Text.Json rejects a fill entry that has no
    /// "sourceId" when deserializing, and C# callers must set it in every object initializer. A
    /// null value is not skipped on writing, since there is no WhenWritingNull condition here,
    /// unlike the optional members of NewBundleDto.
    /// </summary>
    [JsonPropertyName("sourceId")]
    public required string SourceId { get; init; }

    /// <summary>
    /// This names the section that the document in SourceId fills. Like SourceId, it is required,
    /// so an entry cannot be deserialized without a "sectionId". Nothing here stops two entries
    /// from sharing a source or a section.
    /// </summary>
    [JsonPropertyName("sectionId")]
    public required string SectionId { get; init; }
}

/// <summary>
/// The <c>hearing</c> DTO.
/// </summary>
public sealed record NewBundleHearingDto
{
    /// <summary>
    /// When set, the ID of an existing or pending-deletion
    /// hearing type dropdown item, e.g. TBC, PCMH, Guardianship.
    /// </summary>
    [JsonPropertyName("type")]
    public required string Type { get; init; }

    /// <summary>
    /// The date to show in the title e.g. Sat 11 Apr 2026.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("date")]
    public string? Date { get; init; }
}
