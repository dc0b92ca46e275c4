namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

/// <summary>An instance in the not-searchable pile.</summary>
public sealed record TextLayerNotSearchableDto
{
    /// <summary>The queue entry id (for <c>setTextLayer</c>/<c>setInstanceRules</c> <c>entryId</c>).</summary>
    [JsonPropertyName("entryId")]
    public required string EntryId { get; init; }
    /// <summary>The document id.</summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }
    /// <summary>Human-readable document title.</summary>
    [JsonPropertyName("documentTitle")]
    public required string DocumentTitle { get; init; }
    /// <summary>Page the reason applies to (1-indexed); <c>0</c> when document-level.</summary>
    [JsonPropertyName("page")]
    public required int Page { get; init; }
    /// <summary>The reason enum (exact names/casing).</summary>
    [JsonPropertyName("reason")]
    public required TextLayerNotSearchableReason Reason { get; init; }
}
