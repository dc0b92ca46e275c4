using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// <c>mind.canonical.bound.marks.v1</c>: Mind cursor for one page. Rect le on a
/// content-layout page; geometry is omitted and a consumer falls back to the
/// page-provenance route rather than retry.
/// Response to <c>mind.canonical.bound.marks.request.v1</c>:
/// <c>marks.request.schema.json:background</c> describes
/// <c>geometry</c> as recorded and not re-proved on later viewport or
/// projection pressure.
/// </summary>
public sealed record PageMarksDto
{
    /// <summary>File-bound identity from <c>graph.consumer.v1</c>.</summary>
    [JsonPropertyName("documentId")]
    public required string DocumentId { get; init; }

    /// <summary>PDF source binding token (<c>graph.document.head.source.version</c>).</summary>
    [JsonPropertyName("sourceVersion")]
    public required int SourceVersion { get; init; }

    /// <summary>1-indexed page.</summary>
    [JsonPropertyName("page")]
    public required int Page { get; init; }

    /// <summary>Identity of the geometry frame these marks are expressed in; omitted when none is recorded.</summary>
    [JsonPropertyName("geometry")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public PageGeometryDto? Geometry { get; init; }

    /// <summary>All active marks, including <c>projected</c> ones, which are seam refusals manifested as data.</summary>
    [JsonPropertyName("marks")]
    public required IReadOnlyList<PageMarkDto> Marks { get; init; }
}
