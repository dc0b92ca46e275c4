using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// File entry in a source-preview manifest. Bytes is a signed 8-byte integer
/// (<see cref="long"/>).
/// </summary>
/// <remarks>
/// Initialised by deserialisation or by an object initializer in the owning project.
/// </remarks>
public sealed record SourceFileDto
{
    /// <summary>
    /// Display filename.
    /// </summary>
    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>
    /// Reference to this file at the source.
    /// </summary>
    [JsonPropertyName("ref")]
    public required SourceRef Ref { get; init; }

    /// <summary>
    /// File-type classification.
    /// </summary>
    [JsonPropertyName("type")]
    public required FileType Type { get; init; }

    /// <summary>
    /// File size in bytes.
    /// </summary>
    [JsonPropertyName("bytes")]
    public required long Bytes { get; init; }
}
