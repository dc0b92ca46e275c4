/*
 * Immutable record carrying the reach setting sent with a decision-groups query.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record DecisionGroupsQueryDto
{
    /// <summary>
    /// WhenWritingNull omits reach only when its value is null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("reach")]
    public Reach Reach { get; init; }
}
