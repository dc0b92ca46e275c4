using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// One event the server sent, kept so the integration's event delivery can be
/// inspected.
/// </summary>
public sealed record SentTelemetryDto
{
    /// <summary>
    /// Canonical event name, e.g. "bind.recipient.viewed".
    /// </summary>
    [JsonPropertyName("name")]
    required public string Name { get; init; }

    /// <summary>
    /// Timestamp the event was sent.
    /// </summary>
    [JsonPropertyName("at")]
    required public string At { get; init; }

    /// <summary>
    /// Attributes the event carried (for example recipientaudienceid).
    /// </summary>
    [JsonPropertyName("properties")]
    required public IReadOnlyDictionary<string, string> Properties { get; init; }
}
