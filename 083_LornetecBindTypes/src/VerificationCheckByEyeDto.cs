/*
 * Points to a document page for a manual check by eye.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record VerificationCheckByEyeDto
{
    [JsonPropertyName("documentTitle")]
    public required string DocumentTitle { get; init; }
    /// <summary>
    /// Plain int, so no page range is enforced here.
    /// </summary>
    [JsonPropertyName("page")]
    public required int Page { get; init; }
}
