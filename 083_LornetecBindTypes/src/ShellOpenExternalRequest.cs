/*
 * JSON request record holding a single required url string under "url".
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record ShellOpenExternalRequest
{
    [JsonPropertyName("url")]
    public required string Url { get; init; }
}
