/*
 * JSON request body that saves a numbering style under a name, optionally based on another style.
 */
#nullable enable
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record NumberingStylesSaveRequest
{
    /// <summary>
    /// Left out of the written JSON when null.
    /// </summary>
    [JsonPropertyName("basedOn")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? BasedOn { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("style")]
    public required NumberingStyleDto Style { get; init; }
}
