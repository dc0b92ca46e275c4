/*
 * Describes one recipient entry by id, name, audience name and integer group; because every member
 * is required, deserialization fails when any key is missing.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record ExportPreviewBlockedParamsRecipientDto
{
    [JsonPropertyName("recipientId")]
    public required string RecipientId { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("audienceName")]
    public required string AudienceName { get; init; }

    [JsonPropertyName("group")]
    public required int Group { get; init; }
}
