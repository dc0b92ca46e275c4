/*
 * Immutable JSON record pairing a diagnostic key with the setting and the source it reports on.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record SettingsDiagnosticDto
{
    [JsonPropertyName("key")]
    public required SettingsDiagnosticKey Key { get; init; }

    [JsonPropertyName("setting")]
    public required EffectiveSettingKey Setting { get; init; }

    [JsonPropertyName("source")]
    public required SettingSource Source { get; init; }

    [JsonPropertyName("items")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? Items { get; init; }
}
