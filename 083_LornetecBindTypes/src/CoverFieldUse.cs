/*
 * Describes how one cover field is used, with optional label, required and shown settings
 * serialized as JSON.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record CoverFieldUse {
    [JsonPropertyName("field")]
    public required CoverFieldUseField Field { get; init; }

    /// <summary>
    /// Null settings are left out of the written JSON, so nullable values keep unset apart from
    /// empty or false.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("label")]
    public string? Label { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("required")]
    public bool? Required { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("shown")]
    public bool? Shown { get; init; }
}
