using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// A single word of page text, with its text and its bounding rects on the page.
/// </summary>
public sealed record PageTextWordDto
{
    /// <summary>The text of this word.</summary>
    [JsonPropertyName("text")]
    public required string Text { get; init; }

    /// <summary>The word's bounds on the page, one per fragment.</summary>
    [JsonPropertyName("rects")]
    public required IReadOnlyList<PdfRect> Rects { get; init; }

    /// <summary>Optional confidence for this word; omitted when not set.</summary>
    [JsonPropertyName("confidence")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public double? Confidence { get; init; }
}
