/*
 * A blocked reason tagged "auditOurSideOnly" whose only payload is a parameters record holding one
 * audience string.
 */
namespace Lornetec.Bind.Types;

using System.Text.Json;
using System.Text.Json.Serialization;

public sealed record ExportPreviewBlockedAuditOurSideOnlyDto : ExportPreviewBlockedDto
{
    [JsonPropertyName("params")]
    public required ExportPreviewBlockedParamsDto2 Params { get; init; }
}
