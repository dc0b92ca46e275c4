using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// <c>GET /api/telemetry/status</c> response — both switches and the recent queue.
/// </summary>
public sealed record TelemetryStatusDto
{
    /// <summary>The usage telemetry switch.</summary>
    [JsonPropertyName("usage")]
    public required TelemetrySwitchDto Usage { get; init; }

    /// <summary>The error-report telemetry switch.</summary>
    [JsonPropertyName("errorReports")]
    public required TelemetrySwitchDto ErrorReports { get; init; }

    /// <summary>Recently sent usage events, oldest first.</summary>
    [JsonPropertyName("recent")]
    public required IReadOnlyList<SentTelemetryDto> Recent { get; init; }

    /// <summary>
    /// <see langword="true"/> once a person has answered the first-launch choice page.
    /// The web app gates the architect UI behind this; <c>--telemetry-enabled</c> on the
    /// command line records a choice, so a scripted launch is acknowledged too.
    /// </summary>
    [JsonPropertyName("acknowledged")]
    public required bool Acknowledged { get; init; }
}

/// <summary>One telemetry switch.</summary>
public sealed record TelemetrySwitchDto
{
    /// <summary>
    /// <see langword="true"/> when this kind of report is sent — the preference, and while
    /// telemetry is locked on, the lock as well.
    /// </summary>
    [JsonPropertyName("on")]
    public required bool On { get; init; }

    /// <summary>
    /// <see langword="true"/> when this Bind was launched with <c>--telemetry-enabled</c>
    /// or <c>--telemetry-disabled</c>; the switch then cannot be changed from the UI.
    /// </summary>
    [JsonPropertyName("locked")]
    public required bool Locked { get; init; }
}

/// <summary>
/// <c>POST /api/telemetry/track-from-page</c> request — a usage event raised by the page.
/// The server completes the event with its release, platform and session, then queues it.
/// </summary>
public sealed record TelemetryTrackFromPageRequest
{
    /// <summary>Event name, for example <c>"template.connected"</c>.</summary>
    [JsonPropertyName("name")]
    public required string Name { get; init; }

    /// <summary>String or number properties; none of them can identify a person.</summary>
    [JsonPropertyName("properties")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, object?>? Properties { get; init; }
}
