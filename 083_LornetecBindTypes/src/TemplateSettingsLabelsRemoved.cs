/*
 * Holds the three required removal labels that TemplateSettingsLabels exposes through Removed,
 * each bound to a camelCase JSON key.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record TemplateSettingsLabelsRemoved
{
    [JsonPropertyName("superseded")]
    public required string Superseded { get; init; }

    [JsonPropertyName("byDirection")]
    public required string ByDirection { get; init; }

    [JsonPropertyName("withdrawn")]
    public required string Withdrawn { get; init; }
}
