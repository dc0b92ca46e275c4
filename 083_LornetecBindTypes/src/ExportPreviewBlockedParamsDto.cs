/*
 * Message parameters for the audience-guard reason: recipient, audience and bundle-audience
 * strings plus an integer Marks value.
 */
namespace Lornetec.Bind.Types;

using System.Text.Json;
using System.Text.Json.Serialization;

public sealed record ExportPreviewBlockedParamsDto
{
    [JsonPropertyName("recipient")]
    public required string Recipient { get; init; }

    [JsonPropertyName("audience")]
    public required string Audience { get; init; }

    [JsonPropertyName("bundleAudience")]
    public required string BundleAudience { get; init; }

    /// <summary>
    /// Every property is required, so deserialization fails if any of the four keys is absent.
    /// </summary>
    [JsonPropertyName("marks")]
    public required int Marks { get; init; }
}
