using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Per-file-type file count in a source preview.
/// </summary>
/// <remarks>
/// Initialised by deserialisation or by an object initializer in the owning project.
/// </remarks>
public sealed record SourcePreviewByTypeDto
{
    /// <summary>
    /// File-type classification this row aggregates.
    /// </summary>
    [JsonPropertyName("type")]
    public required FileType Type { get; init; }

    /// <summary>
    /// Number of files in the source whose type matches <see cref="Type"/>.
    /// </summary>
    [JsonPropertyName("count")]
    public required int Count { get; init; }
}
