using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Input for retrying a failed preparation. The body names the document and the version the
/// retry targets.
/// </summary>
public sealed record PrepareRetryRequest
{
    /// <summary>The document to retry.</summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>
    /// The version the retry targets.
    /// </summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }
}

/// <summary>The result of a re-prepare or retry enqueue: one entry per refused document.</summary>
public sealed record PrepareRetryResponse
{
    /// <summary>
    /// This is written only when non-null, so a reader may see either no field or a list, and must
    /// handle both the missing and the empty case.
    /// </summary>
    [JsonPropertyName("refused")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<RefusalDto>? Refused { get; init; }
}
