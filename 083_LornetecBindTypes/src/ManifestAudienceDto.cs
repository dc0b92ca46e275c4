using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Wire-safe view of the audience the bind manifest targeted.
/// </summary>
public sealed record ManifestAudienceDto
{
    /// <summary>Audience id.</summary>
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    /// <summary>Audience name.</summary>
    [JsonPropertyName("name")]
    public required string Name { get; init; }
}
