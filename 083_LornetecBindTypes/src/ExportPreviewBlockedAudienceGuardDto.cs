/*
 * Describes a preview blocked by an audience guard, which the base record tags with reasonKey
 * "audienceGuard"; it names the audience, the affected recipient ids and the message parameters.
 */
namespace Lornetec.Bind.Types;

using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

public sealed record ExportPreviewBlockedAudienceGuardDto : ExportPreviewBlockedDto
{
    [JsonPropertyName("params")]
    public required ExportPreviewBlockedParamsDto Params { get; init; }

    [JsonPropertyName("audienceId")]
    public required string AudienceId { get; init; }

    [JsonPropertyName("recipientIds")]
    public required IReadOnlyList<string> RecipientIds { get; init; }

    /// <summary>
    /// A null Bundle is left out of the written JSON entirely rather than written as null.
    /// </summary>
    [JsonPropertyName("bundle")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Bundle { get; init; }
}
