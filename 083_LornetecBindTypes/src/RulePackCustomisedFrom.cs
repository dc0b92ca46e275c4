using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>The pack, by id and version, that a customised pack was made from.</summary>
public sealed record RulePackCustomisedFrom
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("version")]
    public required string Version { get; init; }
}

/// <summary>
/// The rule pack a final was made under, as the manifest records it. A customised pack also
/// carries its origin and the sha-256 of its canonical JSON.
/// </summary>
public sealed record FinalisedRulePack
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("version")]
    public required string? Version { get; init; }

    [JsonPropertyName("customisedFrom")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RulePackCustomisedFrom? CustomisedFrom { get; init; }

    [JsonPropertyName("sha256")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Sha256 { get; init; }
}

/// <summary>
/// Starting values for a new pack made from the neutral pack; a null member keeps the neutral
/// default.
/// </summary>
public sealed record RulePackCreateValues
{
    [JsonPropertyName("paper")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PaperPolicySize? Paper { get; init; }

    [JsonPropertyName("numbering")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public NumberingStyleValues? Numbering { get; init; }

    /// <summary>Section titles, in order.</summary>
    [JsonPropertyName("sections")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public System.Collections.Generic.IReadOnlyList<string>? Sections { get; init; }

    /// <summary>Whether the cover page is produced.</summary>
    [JsonPropertyName("cover")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Cover { get; init; }

    /// <summary>Whether the index (contents) is produced.</summary>
    [JsonPropertyName("contents")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Contents { get; init; }

    [JsonPropertyName("document")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public TemplateSettingsDocument? Document { get; init; }
}
