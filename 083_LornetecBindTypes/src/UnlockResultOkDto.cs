/*
 * Success case of the unlock result, which carries a job identifier.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record UnlockResultOkDto : UnlockResultDto
{
    /// <summary>
    /// Defaults to true so that it matches the "true" union case.
    /// </summary>
    [JsonPropertyName("ok")]
    public bool Ok { get; init; } = true;
    /// <summary>
    /// Required, so a success record cannot be built without a job id.
    /// </summary>
    [JsonPropertyName("jobId")]
    public required string JobId { get; init; }
}
