using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// An engine settled event.
/// </summary>
public sealed record EngineSettledEvent
{
    /// <summary>
    /// Whether the engine has settled.
    /// </summary>
    [JsonPropertyName("settled")]
    public required bool Settled { get; init; }

    /// <summary>
    /// The settings revision.
    /// </summary>
    [JsonPropertyName("revision")]
    public required int Revision { get; init; }
}
