using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One effective setting.
/// </summary>
public sealed record EffectiveSettingDto
{
    /// <summary>
    /// The setting key.
    /// </summary>
    [JsonPropertyName("key")]
    public required EffectiveSettingKey Key { get; init; }

    /// <summary>
    /// The setting value kind.
    /// </summary>
    [JsonPropertyName("kind")]
    public required EffectiveSettingKind Kind { get; init; }

    /// <summary>
    /// The effective setting value as text.
    /// </summary>
    [JsonPropertyName("value")]
    public required string Value { get; init; }

    /// <summary>
    /// The source that won the setting.
    /// </summary>
    [JsonPropertyName("source")]
    public required SettingSource Source { get; init; }

    /// <summary>
    /// The settings-library file version for library-sourced values.
    /// </summary>
    [JsonPropertyName("libraryVersion")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? LibraryVersion { get; init; }

    /// <summary>
    /// Whether the setting is locked.
    /// </summary>
    [JsonPropertyName("locked")]
    public required bool Locked { get; init; }

    /// <summary>
    /// The locked policy, when the setting is locked.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("policy")]
    public string? Policy { get; init; }

    /// <summary>
    /// The registry value name for this setting.
    /// </summary>
    [JsonPropertyName("registryValue")]
    public required string RegistryValue { get; init; }
}
