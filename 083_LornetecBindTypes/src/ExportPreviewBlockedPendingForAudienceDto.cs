/*
 * A blocked-preview variant derived from ExportPreviewBlockedDto that adds an audience id, a
 * per-document breakdown list and its parameters in the ExportPreviewBlockedParamsDto3 shape.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record ExportPreviewBlockedPendingForAudienceDto : ExportPreviewBlockedDto
{
    [JsonPropertyName("params")]
    public required ExportPreviewBlockedParamsDto3 Params { get; init; }

    [JsonPropertyName("audienceId")]
    public required string AudienceId { get; init; }

    [JsonPropertyName("byDocument")]
    public required IReadOnlyList<ExportPreviewBlockedByDocumentDto> ByDocument { get; init; }
}
