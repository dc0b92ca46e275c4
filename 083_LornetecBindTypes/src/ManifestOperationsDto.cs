using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Wire-safe operation-log summary: how many operations were written
/// and the SHA-256 of the log itself.
/// </summary>
public sealed record ManifestOperationsDto
{
    /// <summary>Number of operations in the log.</summary>
    [JsonPropertyName("count")]
    public required int Count { get; init; }

    /// <summary>SHA-256 of the operation log.</summary>
    [JsonPropertyName("sha256")]
    public required string Sha256 { get; init; }
}
