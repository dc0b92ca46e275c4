/*
 * Request body that applies a transition to the operation given by its id; both must be set on
 * construction.
 */
#nullable enable
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record OpTransitionRequest
{
    [JsonPropertyName("operationId")]
    public required string OperationId { get; init; }

    [JsonPropertyName("transition")]
    public required TransitionDto Transition { get; init; }
}
