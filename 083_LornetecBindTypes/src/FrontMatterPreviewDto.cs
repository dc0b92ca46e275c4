using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Front-matter summary: page counts, whether a cover is present,
/// and the content hash.
/// </summary>
public sealed record FrontMatterPreviewDto
{
    /// <summary>
    /// Every member is required, so System.Text.Json rejects a payload missing any of these four
    /// keys.
    /// </summary>
    [JsonPropertyName("pages")]
    public required int Pages { get; init; }

    [JsonPropertyName("coverPages")]
    public required int CoverPages { get; init; }

    [JsonPropertyName("cover")]
    public required bool Cover { get; init; }

    [JsonPropertyName("sha256")]
    public required string Sha256 { get; init; }
}
