namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>A single term-search hit.</summary>
public sealed record TermSearchHitDto
{
    /// <summary>Document the hit belongs to.</summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>Resolved concrete integer source version.</summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    /// <summary>1-based page; may be 0 when not page-scoped.</summary>
    [JsonPropertyName("page")]
    public required int Page { get; init; }

    /// <summary>Heading vs body vs header/footer.</summary>
    [JsonPropertyName("position")]
    public required HitPosition Position { get; init; }

    /// <summary>Match-centered snippet.</summary>
    [JsonPropertyName("snippet")]
    public required string Snippet { get; init; }

    /// <summary>Page-local PDF point rects.</summary>
    [JsonPropertyName("rects")]
    public required IReadOnlyList<PdfRect> Rects { get; init; }

    /// <summary>True when the hit is held without rects.</summary>
    [JsonPropertyName("held")]
    public required bool Held { get; init; }
}
