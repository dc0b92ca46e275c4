/*
 * JSON request record whose only field, load, is dropped from output when null.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record SettingsLibraryHistoryRequest
{
    [JsonPropertyName("load")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public SettingsLibraryHistoryRequestLoad? Load { get; init; }
}
