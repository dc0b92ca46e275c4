using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Content of a <c>lornetec-thumbnails-changed</c> response envelope. Fires when a bundle's
/// document thumbnails have been regenerated and are ready to be re-fetched.
/// </summary>
public sealed record ThumbnailsChangedEvent
{
    /// <summary>Document whose thumbnails have changed.</summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>Bundle version at which the change was observed.</summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }
}
