using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Synchronous-failure payload for a blocked editor download attempt, returned in
/// place of an in-flight job id.
/// </summary>
public sealed record PackPreviewBlockedDto
{
    /// <summary>
    /// Reason the download was blocked.
    /// <para>
    /// Default value is <c>"packExternal"</c>.
    /// </para>
    /// </summary>
    [JsonPropertyName("reasonKey")]
    public string? ReasonKey { get; init; } = "packExternal";

    /// <summary>
    /// Interpolation variables referenced by the reason's translation string
    /// (e.g. <c>audience</c> for <c>packExternal</c>).
    /// </summary>
    [JsonPropertyName("params")]
    public required PackPreviewBlockedParamsDto Params { get; init; }
}
