using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>The server's verdict for one operation kind in the current state — a capability the adapter MUST advertise (R4k).</summary>
/// <remarks>
/// Self-describing: <see cref="OperationKind"/> implies its own natural verb, so the pair alone is
/// unambiguous. <c>as</c> is OPTIONAL and present only to disambiguate a NON-NATURAL pairing — at
/// minimum <c>create-portal-identifier as select-portal</c> reuses the existing open-portal UI
/// posture because no dedicated create-and-open surface is introduced. <c>kind</c> is the
/// authoritative field; if a client does not look at <c>as</c> it still works, it just loses that one
/// distinction. There is no client command bundle to hand this map of: the
/// service evaluates each kind from the shipped <c>binds.v1</c> catalog and server state.
/// </remarks>
public sealed record AllowedActionDto
{
    /// <summary>Which of the five commands this verdict is about.</summary>
    [JsonPropertyName("kind")]
    public required OperationKind Kind { get; init; }

    /// <summary>Optional non-natural verb label; present ONLY when it differs from the kind's natural verb.</summary>
    [JsonPropertyName("as")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? As { get; init; }

    /// <summary>Whether the command is currently allowed.</summary>
    [JsonPropertyName("allowed")]
    public required bool Allowed { get; init; }

    /// <summary>A server-owned reason key when not allowed (e.g. "bind.portal.cannot-keep-editing"). Clients branch on this instead of copying pre-flight rules.</summary>
    [JsonPropertyName("reasonKey")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ReasonKey { get; init; }

    /// <summary>Small structured parameters for messages/telemetry — stable copy schema, no raw titles/filenames/tokens.</summary>
    [JsonPropertyName("params")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, object?>? Params { get; init; }
}
