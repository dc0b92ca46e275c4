/*
 * Response record holding a single required jobId string.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record SourcesCheckResponse
{
    [JsonPropertyName("jobId")]
    public required string JobId { get; init; }
}
