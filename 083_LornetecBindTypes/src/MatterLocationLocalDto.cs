using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A local filesystem path.
/// </summary>
public sealed record MatterLocationLocalDto
    : MatterLocationDto
{
    /// <summary>
    /// Required, so a "local" location without "path" fails to deserialize.
    /// </summary>
    [JsonPropertyName("path")]
    public required string Path { get; init; }
}
