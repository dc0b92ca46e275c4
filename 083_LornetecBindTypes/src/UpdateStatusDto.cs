/*
 * Snapshot of update state: the version, the channel, and whether an update is in progress or
 * staged.
 */
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record UpdateStatusDto
{
    /// <summary>
    /// Each of the four members is required, so an object initializer must set all of them, and
    /// System.Text.Json rejects input that lacks any of them.
    /// </summary>
    [JsonPropertyName("version")]
    public required string         Version    { get; init; }
    [JsonPropertyName("channel")]
    public required UpdateChannel  Channel    { get; init; }
    [JsonPropertyName("inProgress")]
    public required bool           InProgress { get; init; }
    [JsonPropertyName("staged")]
    public required bool           Staged     { get; init; }
}
