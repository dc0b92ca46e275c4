using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A matter's redaction set: whom its redactions hide from. A set made from an audience-list preset
/// carries that preset's id.
/// </summary>
public sealed record RedactionSet
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    /// <summary>Absent when the name is derived from the rule.</summary>
    [JsonPropertyName("name")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Name { get; init; }

    [JsonPropertyName("hiddenFrom")]
    public required HiddenFrom HiddenFrom { get; init; }

    [JsonPropertyName("preset")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Preset { get; init; }
}
