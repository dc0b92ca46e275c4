using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A request to render thumbnails for a set of a document's pages.
/// </summary>
public sealed record PageThumbnailsRequest
{
    /// <summary>The id of the document to render page thumbnails from.</summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>The document source version the page thumbnails are rendered for.</summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    /// <summary>The pages to render.</summary>
    [JsonPropertyName("pages")]
    public required IReadOnlyList<int> Pages { get; init; }
}
