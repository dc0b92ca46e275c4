/*
 * Accepts batches of telemetry events over HTTP, writes one log line per usable event, and
 * forwards each event as a LoggingDto to TrackInsightsPubSub. A separate status endpoint always
 * reports telemetry as enabled. Track skips null or untitled events and catches any exception per
 * event, so one failing event does not stop the rest. Its reply gives both the received count and
 * the count that got through logging and forwarding. ToLoggingDto prefixes titles and truncates
 * keys and values before they are sent.
 */
using System;
using System.Collections.Generic;
using Lornetec.ExceptionHandling;
using Lornetec.Sweeper.Types.Transport;
using log4net;
using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.Sweeper
{
    /// <summary>
    /// Receives telemetry events from the MetaClean app add-in and logs
    /// them to the Sweeper service log file.
    /// </summary>
    [Route("metadata/v1/telemetry")]
    [ApiController]
    public class TelemetryController : ControllerBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TelemetryController));

        // Event titles whose properties are appended to the logged line.
        private static readonly HashSet<string> VerboseEventTitles = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ZaldeRex.AddIn.Bootstrap"
        };

        [HttpPost("track")]
        public IActionResult Track([FromBody] TelemetryBatch batch)
        {
            if (batch?.Events == null)
            {
                return BadRequest("Telemetry batch must contain Events array");
            }

            // Counts every entry, including the null or untitled ones skipped below, so
            // EventsReceived can exceed EventsProcessed.
            var totalReceived = batch.Events.Count;
            log.Debug($"Received telemetry batch: {totalReceived} events from {batch.Source ?? "unknown"}, session {batch.SessionId ?? "unknown"}");

            var totalProcessed = 0;
            foreach (var ev in batch.Events)
            {
                if (ev == null || string.IsNullOrWhiteSpace(ev.Title))
                {
                    continue;
                }

                try
                {
                    var logMessage = $"[Telemetry] {ev.Title} | source={batch.Source ?? "unknown"} | timestamp={ev.Timestamp ?? "none"}";
                    // Only titles in VerboseEventTitles get their properties in the log line;
                    // other events still send their properties through ToLoggingDto.
                    if (VerboseEventTitles.Contains(ev.Title) && ev.Properties != null && ev.Properties.Count > 0)
                    {
                        foreach (var kvp in ev.Properties)
                        {
                            if (!string.IsNullOrEmpty(kvp.Key))
                            {
                                logMessage += $" | {kvp.Key}={kvp.Value ?? string.Empty}";
                            }
                        }
                    }

                    log.Info(logMessage);

                    var loggingDto = ToLoggingDto(ev, batch.Source);
                    TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);

                    totalProcessed += 1;
                }
                catch
                {
                    // Failed so no processed event - don't affect counts
                }
            }

            // Returns 200 with a success status even when some or all events failed; callers
            // compare the two counts to tell.
            return Ok(new TelemetryTrackResponse
            {
                Status = "success",
                EventsReceived = totalReceived,
                EventsProcessed = totalProcessed
            });
        }

        /// <summary>
        /// Maps an incoming telemetry event to the v2 telemetry payload. The
        /// full event title is transmitted as the telemetry "Event Description"
        /// with a "MetaClean." prefix; no mapping lookup is performed.
        /// </summary>
        private static LoggingDto ToLoggingDto(TelemetryEvent ev, string source)
        {
            var title = (ev.Title ?? string.Empty).Trim();
            // Example: "Scan.Start" becomes "MetaClean.Scan.Start", while "metaclean.Scan" is kept
            // as is because the check ignores case.
            var eventDescription = title.StartsWith("MetaClean.", StringComparison.OrdinalIgnoreCase)
                ? title
                : "MetaClean." + title;

            // Build properties dictionary (sanitize keys/values)
            var properties = new Dictionary<string, string>
            {
                { "Event.Source", source ?? "http" }
            };

            foreach (var kvp in ev.Properties)
            {
                if (string.IsNullOrEmpty(kvp.Key))
                {
                    continue;
                }

                // Keys are cut to 64 characters and values to 256, and a null value becomes empty.
                // Truncated keys that collide overwrite each other, with the later one winning. A
                // property named Event.Source replaces the source set above.
                var sanitizedKey = kvp.Key.Length > 64 ? kvp.Key.Substring(0, 64) : kvp.Key;
                var sanitizedValue = kvp.Value ?? string.Empty;
                if (sanitizedValue.Length > 256)
                {
                    sanitizedValue = sanitizedValue.Substring(0, 256);
                }

                properties[sanitizedKey] = sanitizedValue;
            }

            // Build metrics dictionary (sanitize keys)
            var metrics = new Dictionary<string, double>();
            foreach (var kvp in ev.Metrics)
            {
                if (!string.IsNullOrEmpty(kvp.Key))
                {
                    // Metrics use the same 64-character key limit as properties; their values pass
                    // through unchanged.
                    var sanitizedKey = kvp.Key.Length > 64 ? kvp.Key.Substring(0, 64) : kvp.Key;
                    metrics[sanitizedKey] = kvp.Value;
                }
            }

            return new LoggingDto(
                eventDescription,
                properties,
                metrics: metrics);
        }

        /// <summary>
        /// Always returns Enabled = true; nothing in this controller can switch telemetry off.
        /// </summary>
        [HttpGet("status")]
        public IActionResult GetStatus()
        {
            return Ok(new TelemetryStatusResponse
            {
                Enabled = true
            });
        }
    }
}
