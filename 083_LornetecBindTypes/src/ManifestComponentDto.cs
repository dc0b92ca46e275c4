using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A subsystem identifier and version.
/// </summary>
public sealed record ManifestComponentDto
{
    /// <summary>Subsystem name.</summary>
    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>Version string reported by the subsystem.</summary>
    [JsonPropertyName("version")]
    public required string Version { get; init; }
}
