/*
 * Undo counterpart of the redo request, with the same single scope field.
 */
#nullable enable
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record OpUndoRequest
{
    [JsonPropertyName("scope")]
    public required ScopeRefDto Scope { get; init; }
}
