using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>A mark's bundle: an identifier plus its human-readable name.</summary>
public sealed record DocumentMarksBundleDto
{
    /// <summary>
    /// Both members are required, so deserializing a bundle that lacks either property fails.
    /// </summary>
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }
}
