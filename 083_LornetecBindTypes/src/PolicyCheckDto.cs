/*
 * Carries a policy check's JSON result: whether it is allowed, plus an optional reason key and
 * parameters, each left out when null.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record PolicyCheckDto
{
    [JsonPropertyName("allowed")]
    public required bool Allowed { get; init; }

    [JsonPropertyName("reasonKey")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ReasonKey { get; init; }

    /// <summary>
    /// Values are typed as object, so each is serialized by its runtime type.
    /// </summary>
    [JsonPropertyName("params")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, object>? Params { get; init; }
}
