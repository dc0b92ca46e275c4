using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// The requested page thumbnails of a document.
/// </summary>
public sealed record PageThumbnailsDto
{
    /// <summary>The document id the thumbnails were rendered for.</summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>The document source version the thumbnails were rendered for.</summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    /// <summary>The rendered page thumbnails.</summary>
    [JsonPropertyName("pages")]
    public required IReadOnlyList<PageThumbnailDto> Pages { get; init; }
}

/// <summary>
/// A rendered thumbnail for one page.
/// </summary>
public sealed record PageThumbnailDto
{
    /// <summary>The page number the thumbnail was rendered for.</summary>
    [JsonPropertyName("page")]
    public required int Page { get; init; }

    /// <summary>The thumbnail image URL.</summary>
    [JsonPropertyName("url")]
    public required string Url { get; init; }
}
