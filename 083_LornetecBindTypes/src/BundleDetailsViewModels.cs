/*
 * Records that carry bundle details as JSON. They cover a bundle's full details view, a request by
 * bundle id, a hearing entry and a front-matter preview request. Each property maps to a fixed
 * camelCase JSON key. Nullable members marked WhenWritingNull are left out of the output when
 * null. Required members must be set when the object is created.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Groups one bundle's details with its case and matter data. System.Text.Json also rejects input
/// that lacks any required member when deserializing.
/// </summary>
public sealed record class BundleDetailsViewDto
{
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    [JsonPropertyName("details")]
    public required BundleDetails Details { get; init; }

    [JsonPropertyName("case")]
    public required CaseDetailsViewDto Case { get; init; }

    [JsonPropertyName("matter")]
    public required CaseDetails Matter { get; init; }

    /// <summary>
    /// When null, the key is not written, which differs from an empty list. An empty list is still
    /// written.
    /// </summary>
    [JsonPropertyName("incomplete")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<RequiredDetail>? Incomplete { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("incompleteFields")]
    public IReadOnlyList<string>? IncompleteFields { get; init; }

    [JsonPropertyName("seriesUse")]
    public required IReadOnlyList<SeriesUseDto> SeriesUse { get; init; }

    [JsonPropertyName("locked")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public BundleDetailsViewLocked? Locked { get; init; }

    /// <summary>
    /// Being nullable, null drops the key, while false is still written.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("seriesLocked")]
    public bool? SeriesLocked { get; init; }
}

public sealed record class BundleDetailsRequest
{
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }
}

/// <summary>
/// Date is held as a plain string and is not parsed here.
/// </summary>
public sealed record class BundleDetailsHearing
{
    [JsonPropertyName("type")]
    public required string Type { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("date")]
    public string? Date { get; init; }
}

/// <summary>
/// Only BundleId is required, and each optional section is omitted from the JSON when null.
/// </summary>
public sealed record class BundleFrontMatterPreviewRequest
{
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    [JsonPropertyName("details")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public BundleDetails? Details { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("case")]
    public BundleOverrides? Case { get; init; }

    [JsonPropertyName("placeholders")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public CoverPlaceholders? Placeholders { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("templates")]
    public TemplateSettings? Templates { get; init; }
}
