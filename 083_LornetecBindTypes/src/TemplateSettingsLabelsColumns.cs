/*
 * Carries the column header labels that TemplateSettingsLabels exposes through Columns, each
 * mapped to a camelCase JSON name.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record TemplateSettingsLabelsColumns
{
    [JsonPropertyName("tab")]
    public required string Tab { get; init; }

    [JsonPropertyName("title")]
    public required string Title { get; init; }

    [JsonPropertyName("date")]
    public required string Date { get; init; }

    [JsonPropertyName("pages")]
    public required string Pages { get; init; }

    /// <summary>
    /// Identifier, Note and MainPage may be null, and a null value is then dropped from the
    /// serialized output. Tab, Title, Date and Pages are required in any object initializer.
    /// </summary>
    [JsonPropertyName("identifier")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Identifier { get; init; }

    [JsonPropertyName("note")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Note { get; init; }

    [JsonPropertyName("mainPage")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? MainPage { get; init; }
}
