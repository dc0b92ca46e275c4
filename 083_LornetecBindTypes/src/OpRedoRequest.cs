/*
 * Redo request body, whose JSON carries only the required scope.
 */
#nullable enable
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record OpRedoRequest
{
    [JsonPropertyName("scope")]
    public required ScopeRefDto Scope { get; init; }
}
