/*
 * A blocked-preview variant derived from ExportPreviewBlockedDto whose only added member is a
 * params object holding a recipient list.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record ExportPreviewBlockedRecipientsNeedSeparateExportsDto : ExportPreviewBlockedDto
{
    [JsonPropertyName("params")]
    public required ExportPreviewBlockedParamsDto4 Params { get; init; }
}
