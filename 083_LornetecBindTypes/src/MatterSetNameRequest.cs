using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

#pragma warning disable CL0002
/// <summary>
/// Name must be present on read. Reference is left out of written JSON when null, so it reads back
/// as null.
/// </summary>
public sealed record MatterSetNameRequest
{
    /// <summary>New canonical name (trimmed, non-empty).</summary>
    [JsonPropertyName("name")]
    public required string Name { get; init; }


    /// <summary>Optional long ref carried by the change event.</summary>
    [JsonPropertyName("reference")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Reference { get; init; }
}
#pragma warning restore
