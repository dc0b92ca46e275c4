using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Preview response carrying the job id.
/// </summary>
public sealed record GeneratePreviewResponse
{
    /// <summary>
    /// Required, so a reply without jobId fails to deserialize.
    /// </summary>
    [JsonPropertyName("jobId")]
    public required string JobId { get; init; }
}
