/*
 * Defines the JSON shapes for telemetry: a batch of events tagged with a source and session id, a
 * reply counting received and processed events, and an enabled-flag reply. JsonProperty attributes
 * fix every key name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lornetec.HttpListener.Models
{
    public class TelemetryEvent
    {
        [JsonProperty("title")]
        public string Title { get; set; } = "";

        /// <summary>
        /// The initializers give an empty dictionary, not null, when the JSON omits the key.
        /// </summary>
        [JsonProperty("properties")]
        public Dictionary<string, string> Properties { get; set; } = new();

        [JsonProperty("metrics")]
        public Dictionary<string, double> Metrics { get; set; } = new();

        /// <summary>
        /// Kept as plain text, so the timestamp is neither parsed nor checked here.
        /// </summary>
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; } = "";
    }

    public class TelemetryBatch
    {
        [JsonProperty("events")]
        public List<TelemetryEvent> Events { get; set; } = new();

        [JsonProperty("source")]
        public string Source { get; set; } = "";

        [JsonProperty("sessionId")]
        public string SessionId { get; set; } = "";
    }

    public class TelemetryTrackResponse
    {
        /// <summary>
        /// Defaults to success unless a caller sets another status.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; } = "success";

        [JsonProperty("eventsReceived")]
        public int EventsReceived { get; set; }

        [JsonProperty("eventsProcessed")]
        public int EventsProcessed { get; set; }
    }

    public class TelemetryStatusResponse
    {
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }
    }
}
