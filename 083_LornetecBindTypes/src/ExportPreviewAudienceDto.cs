/*
 * Holds an audience's id and display name, both required and written under lowercase JSON property
 * names.
 */
namespace Lornetec.Bind.Types;

using System.Text.Json;
using System.Text.Json.Serialization;

public sealed record ExportPreviewAudienceDto
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }
}
