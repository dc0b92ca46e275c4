/*
 * Serializes a successful cover attach result: an ok flag that defaults to true, plus the required
 * settings document.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record CoverAttachResultOkDto : CoverAttachResultDto
{
    [JsonPropertyName("ok")]
    public bool Ok { get; init; } = true;

    [JsonPropertyName("document")]
    public required TemplateSettingsDocument Document { get; init; }
}
