using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A named, versioned audience list: the tier ladder (first tier is our side) and the preset
/// redaction rules offered with it.
/// </summary>
public sealed record AudienceList
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("version")]
    public required string Version { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>In ladder order.</summary>
    [JsonPropertyName("tiers")]
    public required IReadOnlyList<AudienceListTier> Tiers { get; init; }

    [JsonPropertyName("presets")]
    public required IReadOnlyList<AudienceListPreset> Presets { get; init; }
}

public sealed record AudienceListTier
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }
}

/// <summary>A preset redaction rule; a matter's redaction set with the same rule mirrors it.</summary>
public sealed record AudienceListPreset
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("hiddenFrom")]
    public required HiddenFrom HiddenFrom { get; init; }
}
