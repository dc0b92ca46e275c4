/*
 * Carries one change notification: a revision number, the affected scopes and change kinds, and
 * optionally the changed ids or a many flag.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record MatterChangedDto
{
    [JsonPropertyName("revision")]
    public required int Revision { get; init; }

    [JsonPropertyName("scopes")]
    public required IReadOnlyList<ScopeRefDto> Scopes { get; init; }

    [JsonPropertyName("kinds")]
    public required IReadOnlyList<MatterChangeKind> Kinds { get; init; }

    /// <summary>
    /// When null, this key is left out of the JSON entirely, so readers must treat a missing key as
    /// null.
    /// </summary>
    [JsonPropertyName("ids")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? Ids { get; init; }

    [JsonPropertyName("many")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Many { get; init; }
}
