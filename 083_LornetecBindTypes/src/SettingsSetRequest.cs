/*
 * JSON request record carrying one required settings-values object under "values".
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record SettingsSetRequest
{
    [JsonPropertyName("values")]
    public required BindSettingsValues Values { get; init; }
}
