using Lornetec.Sweeper.Types;
using Newtonsoft.Json;

namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// Telemetry event data transfer object
/// </summary>
public class TelemetryEvent : ITelemetryPayload
{
    /// <summary>
    /// Event title/name
    /// </summary>
    [JsonProperty("title")]
    public string Title { get; set; } = "";

    /// <summary>
    /// Event properties (metadata)
    /// </summary>
    [JsonProperty("properties")]
    public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Event metrics (numeric data)
    /// </summary>
    [JsonProperty("metrics")]
    public Dictionary<string, double> Metrics { get; set; } = new Dictionary<string, double>();

    /// <summary>
    /// Event timestamp
    /// </summary>
    [JsonProperty("timestamp")]
    public string Timestamp { get; set; } = "";
}

/// <summary>
/// Telemetry event batch data transfer object
/// </summary>
public class TelemetryBatch
{
    /// <summary>
    /// List of events to submit
    /// </summary>
    [JsonProperty("events")]
    public List<TelemetryEvent> Events { get; set; } = new List<TelemetryEvent>();

    /// <summary>
    /// Source of the events
    /// </summary>
    [JsonProperty("source")]
    public string Source { get; set; } = "";

    /// <summary>
    /// Session identifier
    /// </summary>
    [JsonProperty("sessionId")]
    public string SessionId { get; set; } = "";
}

/// <summary>
/// Telemetry track API response
/// </summary>
public class TelemetryTrackResponse
{
    /// <summary>
    /// Response status
    /// </summary>
    [JsonProperty("status")]
    public string Status { get; set; } = "success";

    /// <summary>
    /// Number of events received in the batch
    /// </summary>
    [JsonProperty("eventsReceived")]
    public int EventsReceived { get; set; }

    /// <summary>
    /// Number of events successfully processed
    /// </summary>
    [JsonProperty("eventsProcessed")]
    public int EventsProcessed { get; set; }
}

/// <summary>
/// Telemetry status API response
/// </summary>
public class TelemetryStatusResponse
{
    /// <summary>
    /// Indicates if telemetry submission is enabled
    /// </summary>
    [JsonProperty("enabled")]
    public bool Enabled { get; set; }
}
