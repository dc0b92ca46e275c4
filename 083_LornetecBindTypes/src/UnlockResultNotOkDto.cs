/*
 * Failure case of the unlock result.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record UnlockResultNotOkDto : UnlockResultDto
{
    /// <summary>
    /// Defaults to false so that it matches the "false" union case.
    /// </summary>
    [JsonPropertyName("ok")]
    public bool Ok { get; init; } = false;
    /// <summary>
    /// Falls back to "wrongPassword" when no key is given.
    /// </summary>
    [JsonPropertyName("errorKey")]
    public string ErrorKey { get; init; } = "wrongPassword";
}
