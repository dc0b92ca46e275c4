using System.Collections.Generic;
using System.Text.Json.Serialization;


namespace Lornetec.Bind.Types;

/// <summary>
/// Request body for a bulk transition.
/// </summary>
public sealed record BulkTransitionDto
{
    /// <summary>
    /// Target state.
    /// </summary>
    [JsonPropertyName("transition")]
    public required TransitionDto Transition { get; init; }

    /// <summary>
    /// Optional scope reference.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonPropertyName("scopeRef")]
    public ScopeRefDto? ScopeRef { get; init; }

    /// <summary>
    /// Selection criteria.
    /// </summary>
    [JsonPropertyName("criteria")]
    public required BulkCriteria Criteria { get; init; }

    /// <summary>
    /// Optional ids of the operations to transition.
    /// </summary>
    [JsonPropertyName("operationIds")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? OperationIds { get; init; }

    /// <summary>
    /// Bundle set id this call writes its operation snapshots into.
    /// </summary>
    [JsonPropertyName("intoBundleSet")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? IntoBundleSet { get; init; }
}
