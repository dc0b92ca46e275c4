namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

/// <summary>Per-document per-region hit counts for a term search.</summary>
public sealed record TermSearchDocumentDto
{
    /// <summary>Document the hits belong to.</summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>Display title when resolvable. PII-grade.</summary>
    [JsonPropertyName("documentTitle")]
    public required string DocumentTitle { get; init; }

    /// <summary>Header hit count.</summary>
    [JsonPropertyName("header")]
    public required int Header { get; init; }

    /// <summary>Footer hit count.</summary>
    [JsonPropertyName("footer")]
    public required int Footer { get; init; }

    /// <summary>Body hit count.</summary>
    [JsonPropertyName("body")]
    public required int Body { get; init; }
}
