using Newtonsoft.Json;

namespace Lornetec.HttpListener.CompareTool.Models;

/// <summary>
/// Request model for tracking telemetry events.
/// </summary>
public class TelemetryEvent
{
    /// <summary>
    /// The event title/name.
    /// </summary>
    [JsonProperty("title")]
    public string Title { get; set; } = "";

    /// <summary>
    /// Optional properties/dimensions for the event.
    /// </summary>
    [JsonProperty("properties")]
    public Dictionary<string, string> Properties { get; set; } = new();

    /// <summary>
    /// Optional numeric metrics for the event.
    /// </summary>
    [JsonProperty("metrics")]
    public Dictionary<string, double> Metrics { get; set; } = new();

    /// <summary>
    /// Timestamp when the event occurred.
    /// </summary>
    [JsonProperty("timestamp")]
    public string Timestamp { get; set; } = "";
}

/// <summary>
/// Request model for batch telemetry events.
/// </summary>
public class TelemetryBatch
{
    /// <summary>
    /// List of telemetry events to track.
    /// </summary>
    [JsonProperty("events")]
    public List<TelemetryEvent> Events { get; set; } = new();

    /// <summary>
    /// Source of the events.
    /// </summary>
    [JsonProperty("source")]
    public string Source { get; set; } = "";

    /// <summary>
    /// Optional session ID for correlating events within a session.
    /// </summary>
    [JsonProperty("sessionId")]
    public string SessionId { get; set; } = "";
}

/// <summary>
/// Response model for telemetry tracking.
/// </summary>
public class TelemetryTrackResponse
{
    /// <summary>
    /// Status of the telemetry request.
    /// </summary>
    [JsonProperty("status")]
    public string Status { get; set; } = "success";

    /// <summary>
    /// Number of events received.
    /// </summary>
    [JsonProperty("eventsReceived")]
    public int EventsReceived { get; set; }

    /// <summary>
    /// Number of events successfully processed.
    /// </summary>
    [JsonProperty("eventsProcessed")]
    public int EventsProcessed { get; set; }
}

/// <summary>
/// Response model for telemetry status check.
/// </summary>
public class TelemetryStatusResponse
{
    /// <summary>
    /// Whether telemetry is enabled.
    /// </summary>
    [JsonProperty("enabled")]
    public bool Enabled { get; set; }
}
