/*
 * Defines the JSON shapes for a suggestion request and its result. A request wraps a find request
 * plus an optional uncovered-only flag. A result reports how many documents were scanned, groups
 * of suggestions, hidden entries and not-scanned items. Each suggestion carries counts and a
 * snippet, plus optional fields that are left out of the JSON when null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record SuggestRequestDto
{
    [JsonPropertyName("find")]
    public required FindRequestDto Find { get; init; }

    /// <summary>
    /// When this is null the key is omitted from the serialized JSON instead of being written as
    /// null.
    /// </summary>
    [JsonPropertyName("uncoveredOnly")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? UncoveredOnly { get; init; }
}

public sealed record SuggestResultDto
{
    [JsonPropertyName("documentsScanned")]
    public required int DocumentsScanned { get; init; }

    /// <summary>
    /// Every required member must be set in the initializer, so an empty result still serializes
    /// these lists as empty arrays.
    /// </summary>
    [JsonPropertyName("groups")]
    public required IReadOnlyList<SuggestionGroupDto> Groups { get; init; }

    [JsonPropertyName("hidden")]
    public required IReadOnlyList<string> Hidden { get; init; }

    [JsonPropertyName("notScanned")]
    public required IReadOnlyList<NotScannedDto> NotScanned { get; init; }
}

public sealed record SuggestionGroupDto
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("category")]
    public required SuggestionCategory Category { get; init; }

    [JsonPropertyName("label")]
    public required string Label { get; init; }

    [JsonPropertyName("suggestions")]
    public required IReadOnlyList<SuggestionDto> Suggestions { get; init; }
}

public sealed record SuggestionDto
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("text")]
    public required string Text { get; init; }

    [JsonPropertyName("occurrences")]
    public required int Occurrences { get; init; }

    [JsonPropertyName("documents")]
    public required int Documents { get; init; }

    [JsonPropertyName("snippet")]
    public required string Snippet { get; init; }

    /// <summary>
    /// This and the nullable members below are dropped from the JSON when null, so a missing key
    /// means no value.
    /// </summary>
    [JsonPropertyName("coveredBy")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? CoveredBy { get; init; }

    [JsonPropertyName("variants")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? Variants { get; init; }

    [JsonPropertyName("demoted")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public SuggestionDemotedDto? Demoted { get; init; }

    [JsonPropertyName("inTitles")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<TitleHitDto>? InTitles { get; init; }
}

/// <summary>
/// A suggestion counts as demoted only when this object is present, because SuggestionDto omits it
/// when null.
/// </summary>
public sealed record SuggestionDemotedDto
{
    [JsonPropertyName("reason")]
    public required SuppressionReason Reason { get; init; }
}
