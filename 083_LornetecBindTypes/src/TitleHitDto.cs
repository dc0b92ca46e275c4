using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A match against the bundle's title rather than an individual entry. Surfaces in
/// <see cref="SearchResultDto.TitleHits"/> when the query matched a bundle's title text
/// (e.g. "Speaker Notes" matching a presentation named "Convention Overview.pptx").
/// </summary>
public sealed record TitleHitDto
{
    /// <summary>Bundle that owns the title.</summary>
    [JsonPropertyName("bundleId")]
    public required string BundleId { get; init; }

    /// <summary>Entry whose title matched, or empty (Guid.Empty serialised) when the title comes from the bundle itself.</summary>
    [JsonPropertyName("entryId")]
    public required string EntryId { get; init; }

    /// <summary>Title text as stored on the bundle/entry at the version that was searched.</summary>
    [JsonPropertyName("title")]
    public required string Title { get; init; }
}
