/*
 * Parameters for the audit-our-side-only reason, carrying a single required audience string.
 */
namespace Lornetec.Bind.Types;

using System.Text.Json;
using System.Text.Json.Serialization;

public sealed record ExportPreviewBlockedParamsDto2
{
    [JsonPropertyName("audience")]
    public required string Audience { get; init; }
}
