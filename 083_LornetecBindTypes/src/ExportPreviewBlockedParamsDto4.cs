/*
 * Wraps a required list of recipient entries serialized under the "recipients" key.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record ExportPreviewBlockedParamsDto4
{
    [JsonPropertyName("recipients")]
    public required IReadOnlyList<ExportPreviewBlockedParamsRecipientDto> Recipients { get; init; }
}
