/*
 * Declares the JSON shapes for a matter's audiences, its redaction sets and one library list row,
 * each property bound to a fixed wire name. With System.Text.Json, a missing member marked
 * required makes deserialization throw. Nullable members are left out of written JSON when null,
 * so readers see an absent key instead of null. AudienceListDto nests AudienceDto for both tiers
 * and custom audiences, and RedactionSetDto for presets. DefaultPresetId is a plain string, and
 * nothing here checks that it matches an id in Presets.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>The matter's audiences: the tier ladder, custom audiences, and the preset sets.</summary>
public sealed record AudienceListDto
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("version")]
    public required string Version { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>
    /// Tiers and Custom use the same AudienceDto shape, so the list an entry sits in is what marks
    /// it as a tier or a custom audience.
    /// </summary>
    [JsonPropertyName("tiers")]
    public required IReadOnlyList<AudienceDto> Tiers { get; init; }

    [JsonPropertyName("custom")]
    public required IReadOnlyList<AudienceDto> Custom { get; init; }

    [JsonPropertyName("presets")]
    public required IReadOnlyList<RedactionSetDto> Presets { get; init; }

    [JsonPropertyName("defaultPresetId")]
    public required string DefaultPresetId { get; init; }
}

/// <summary>A tier or custom audience; rank 0 is our side.</summary>
public sealed record AudienceDto
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>
    /// Rank is required because a missing rank would otherwise deserialize as 0, which reads as our
    /// side.
    /// </summary>
    [JsonPropertyName("rank")]
    public required int Rank { get; init; }

    /// <summary>
    /// When OurSide was never set, the key is not written, and reading it back gives null rather
    /// than false.
    /// </summary>
    [JsonPropertyName("ourSide")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? OurSide { get; init; }

    /// <summary>The tier a custom audience is treated as.</summary>
    [JsonPropertyName("treatAs")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? TreatAs { get; init; }
}

public sealed record RedactionSetDto
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("hiddenFrom")]
    public required HiddenFrom HiddenFrom { get; init; }

    /// <summary>The audience-list preset this set mirrors, if any.</summary>
    [JsonPropertyName("preset")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Preset { get; init; }
}

/// <summary>One library document, as the library list shows it.</summary>
public sealed record LibraryDocumentDto
{
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    [JsonPropertyName("title")]
    public required string Title { get; init; }

    /// <summary>
    /// The date travels as text, not as a DateTime, so its format is whatever the writer produced.
    /// </summary>
    [JsonPropertyName("date")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Date { get; init; }

    [JsonPropertyName("sourceId")]
    public required string SourceId { get; init; }

    [JsonPropertyName("sourceName")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? SourceName { get; init; }

    [JsonPropertyName("fileType")]
    public required FileType FileType { get; init; }

    [JsonPropertyName("adoptedVersion")]
    public required int AdoptedVersion { get; init; }

    [JsonPropertyName("pageCount")]
    public required int PageCount { get; init; }

    [JsonPropertyName("newerVersion")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? NewerVersion { get; init; }

    [JsonPropertyName("missingAtSource")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? MissingAtSource { get; init; }

    [JsonPropertyName("bundles")]
    public required IReadOnlyList<LibraryDocumentBundleDto> Bundles { get; init; }

    [JsonPropertyName("preparation")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DocumentPreparationDto? Preparation { get; init; }
}
