namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>The Bind app's per-document text-layer policy and the read-only summary of its text layers.</summary>
public sealed record TextLayerDto
{
    /// <summary>The app-wide policy for the Bind section (governing role and behavior).</summary>
    [JsonPropertyName("policy")]
    public required TextLayerPolicy Policy { get; init; }
    /// <summary>Pages in the document.</summary>
    [JsonPropertyName("pages")]
    public required int Pages { get; init; }
    /// <summary>Pages with real, search-match-capable own text.</summary>
    [JsonPropertyName("ownText")]
    public required int OwnText { get; init; }
    /// <summary>Pages carrying the Lornetec-stamped invisible OCR layer.</summary>
    [JsonPropertyName("ocrLayer")]
    public required int OcrLayer { get; init; }
    /// <summary>Instances with no usable text layer (the not-searchable pile).</summary>
    [JsonPropertyName("notSearchable")]
    public required IReadOnlyList<TextLayerNotSearchableDto> NotSearchable { get; init; }
    /// <summary>Instances with a non-<c>automatic</c> override (bulk-driveable; see PROTOCOL).</summary>
    [JsonPropertyName("overrides")]
    public required IReadOnlyList<TextLayerOverrideDto> Overrides { get; init; }
}
