/*
 * Declares tabular-index settings for JSON: one optional enabled flag and five required members,
 * each bound to its own camel-case property name.
 */
namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;
using System.CodeDom.Compiler;
using System.Collections.Generic;

/// <summary>
/// Tabular-index configuration.
/// </summary>
public sealed partial record TemplateSettingsIndex
{
    /// <summary>
    /// Null means the flag was not given, and serializing then omits the property instead of
    /// writing null.
    /// </summary>
    [JsonPropertyName("enabled")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Enabled { get; init; }

    /// <summary>
    /// Because this is required, JSON that lacks the property fails to deserialize.
    /// </summary>
    [JsonPropertyName("layout")]
    public required string Layout { get; init; }

    [JsonPropertyName("columns")]
    public required IReadOnlyList<TemplateSettingsIndexColumn> Columns { get; init; }

    [JsonPropertyName("dateFormat")]
    public required IndexDateFormat DateFormat { get; init; }

    [JsonPropertyName("groupBySection")]
    public required bool GroupBySection { get; init; }

    [JsonPropertyName("struckOut")]
    public required TemplateSettingsIndexStruckOut StruckOut { get; init; }
}
