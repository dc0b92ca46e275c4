/*
 * Describes the JSON shape of a rule pack for System.Text.Json. Members marked required must be
 * set when the record is built, and nullable members carry WhenWritingNull so an unset value
 * leaves its key out of the output instead of writing null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types
{
/// <summary>
/// Record equality compares the list members by reference, so two packs holding separate lists with
/// the same items are not equal.
/// </summary>
public sealed record RulePackDto
{
  [JsonPropertyName("id")] public required string Id { get; init; }
  [JsonPropertyName("name")] public required string Name { get; init; }
  [JsonPropertyName("version")] public required string Version { get; init; }
  [JsonPropertyName("jurisdiction"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? Jurisdiction { get; init; }
  [JsonPropertyName("source")] public required RulePackSource Source { get; init; }
  [JsonPropertyName("changePolicy")] public required ChangePolicy ChangePolicy { get; init; }
  [JsonPropertyName("identifierSeries")] public required IReadOnlyList<IdentifierSeries> IdentifierSeries { get; init; }
  [JsonPropertyName("stamps")] public required IReadOnlyList<StampDefinition> Stamps { get; init; }
  [JsonPropertyName("paper")] public required PaperPolicy Paper { get; init; }
  [JsonPropertyName("templates")] public required TemplateSettings Templates { get; init; }
  [JsonPropertyName("ocrTextLayer")] public required TextLayerPolicy OcrTextLayer { get; init; }
  /// <summary>
  /// A null list drops the sections key entirely, while an empty list is still written as an empty
  /// array.
  /// </summary>
  [JsonPropertyName("sections"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public IReadOnlyList<RulePackSection>? Sections { get; init; }
  [JsonPropertyName("defaultAudience"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? DefaultAudience { get; init; }
  /// <summary>
  /// There are three states here: null leaves the key out, while false and true are both written.
  /// </summary>
  [JsonPropertyName("suggestTerms"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public bool? SuggestTerms { get; init; }
  [JsonPropertyName("audienceList"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public string? AudienceList { get; init; }
  [JsonPropertyName("requiredDetails"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public IReadOnlyList<RequiredDetail>? RequiredDetails { get; init; }
  [JsonPropertyName("redactionBox"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public RulePackRedactionBox? RedactionBox { get; init; }
  [JsonPropertyName("customisedFrom"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public RulePackCustomisedFrom? CustomisedFrom { get; init; }
  /// <summary>
  /// Unlike the optional flags around it, Visible is non-nullable and required, so it is written on
  /// every serialization, false included.
  /// </summary>
  [JsonPropertyName("visible")] public required bool Visible { get; init; }
  [JsonPropertyName("lockedByPolicy"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public bool? LockedByPolicy { get; init; }
  [JsonPropertyName("isDefault"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public bool? IsDefault { get; init; }
  [JsonPropertyName("library"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public RulePackLibraryNoteDto? Library { get; init; }
}
}
