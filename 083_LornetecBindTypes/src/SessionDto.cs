/*
 * Carries one session's JSON shape: name, reference, location, suggestion and lock are optional
 * and left out of output when null, while the dirty and readOnly flags must always be present.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record SessionDto
{
    [JsonPropertyName("name")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Name { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("reference")]
    public string? Reference { get; init; }

    [JsonPropertyName("location")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public MatterLocationDto? Location { get; init; }

    /// <summary>
    /// Holds the suggested name and reference as a sibling of this session's own name and
    /// reference, so both can be serialized side by side.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("suggested")]
    public SessionSuggestedDto? Suggested { get; init; }

    /// <summary>
    /// Because it is required, deserializing JSON that lacks "dirty" throws instead of defaulting
    /// to false.
    /// </summary>
    [JsonPropertyName("dirty")]
    public required bool Dirty { get; init; }

    [JsonPropertyName("readOnly")]
    public required bool ReadOnly { get; init; }

    [JsonPropertyName("lock")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public MatterLockDto? Lock { get; init; }
}
