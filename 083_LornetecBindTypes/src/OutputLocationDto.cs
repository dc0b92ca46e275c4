using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Resolved output location and filename for an editor-download operation.
/// Invariant: <see cref="FileName"/> is null for composite packs, non-null for
/// single-document packs. Enforced at the producing seam, not in the DTO itself.
/// </summary>
public sealed record OutputLocationDto
{
    /// <summary>
    /// Required, so deserializing JSON without "folder" throws.
    /// </summary>
    [JsonPropertyName("folder")]
    public required string Folder { get; init; }

    /// <summary>
    /// Omitted from JSON when null, so composite packs send no fileName key.
    /// </summary>
    [JsonPropertyName("fileName")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? FileName { get; init; }
}
