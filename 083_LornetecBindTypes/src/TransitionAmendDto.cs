using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Amend the pending redaction in-place. Re-anchor Page + Rects, mint a redaction-set, retag reason or not-for clauses.
/// </summary>
public sealed record TransitionAmendDto : TransitionDto
{
    /// <summary>Existing redaction-set identifier to re-use rather than minting a new one.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("redactionSetId")]
    public string? RedactionSetId { get; init; }

    /// <summary>New reason code to apply to the pending redaction. Previous reason is replaced.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("reasonCode")]
    public string? ReasonCode { get; init; }

    /// <summary>New not-for justification text. Previous not-for is replaced.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("notFor")]
    public string? NotFor { get; init; }

    /// <summary>Replacement bounding boxes for the pending redaction. Null keeps the existing Rects.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("rects")]
    public IReadOnlyList<PdfRect>? Rects { get; init; }

    /// <summary>Replacement 1-based page number for the pending redaction. Null keeps the existing Page.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("page")]
    public int? Page { get; init; }
}
