using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A complete effective-settings snapshot.
/// </summary>
public sealed record EffectiveSettingsDto
{
    /// <summary>
    /// The effective settings.
    /// </summary>
    [JsonPropertyName("settings")]
    public required IReadOnlyList<EffectiveSettingDto> Settings { get; init; }

    /// <summary>
    /// The settings-library status.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("library")]
    public LibraryStatusDto? Library { get; init; }

    /// <summary>
    /// The settings diagnostics.
    /// </summary>
    [JsonPropertyName("diagnostics")]
    public required IReadOnlyList<SettingsDiagnosticDto> Diagnostics { get; init; }
}
