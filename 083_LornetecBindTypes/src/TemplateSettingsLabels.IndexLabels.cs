/*
 * Holds the text labels for a template's index settings as a record bound to camelCase JSON keys.
 * Column labels and removal labels sit in their own nested records, and the page range separator
 * has its own type. Every property except Pointer is marked required, so any object initializer
 * must set it.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed partial record TemplateSettingsLabels
{
    [JsonPropertyName("indexHeading")]
    public required string IndexHeading { get; init; }

    [JsonPropertyName("columns")]
    public required TemplateSettingsLabelsColumns Columns { get; init; }

    [JsonPropertyName("between")]
    public required string Between { get; init; }

    [JsonPropertyName("partiesJoiner")]
    public required string PartiesJoiner { get; init; }

    [JsonPropertyName("preparedBy")]
    public required string PreparedBy { get; init; }

    [JsonPropertyName("struckOut")]
    public required string StruckOut { get; init; }

    [JsonPropertyName("pageRangeSeparator")]
    public required TemplateSettingsLabelsPageRangeSeparator PageRangeSeparator { get; init; }

    [JsonPropertyName("slipSheet")]
    public required string SlipSheet { get; init; }

    [JsonPropertyName("placeholder")]
    public required string Placeholder { get; init; }

    [JsonPropertyName("withdrawn")]
    public required string Withdrawn { get; init; }

    [JsonPropertyName("removed")]
    public required TemplateSettingsLabelsRemoved Removed { get; init; }

    /// <summary>
    /// Pointer is the only optional member here. When it is null, it is left out of the serialized
    /// JSON instead of being written as null.
    /// </summary>
    [JsonPropertyName("pointer")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Pointer { get; init; }
}
