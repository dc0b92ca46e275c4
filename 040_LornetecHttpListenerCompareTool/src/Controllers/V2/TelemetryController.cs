/*
 * Accepts batches of telemetry events over HTTP and forwards each valid event to the shared
 * application telemetry client, but only when a desktop setting read over a named pipe says
 * statistics are enabled. Track validates the batch, asks IsTelemetryEnabled, checks the
 * provider's client, then tracks the events one at a time. GetStatus exposes the same setting
 * lookup on its own. Apart from a null batch, a null Events list or an unexpected failure, Track
 * answers 200 with a status of success, disabled or error, plus counts of events received and
 * processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Lornetec.AppInsights;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.HttpListener.CompareTool.Models;
using log4net;
using Microsoft.AspNetCore.Mvc;

namespace Lornetec.HttpListener.CompareTool.Controllers.V2
{
    /// <summary>
    /// Controller for receiving telemetry events from clients.
    /// Returns 200 OK for valid batches (even if telemetry is disabled) to avoid client-side errors.
    /// </summary>
    [ApiController]
    [Route("v2/telemetry")]
    public class TelemetryController : ControllerBase
    {
        /// <summary>
        /// One logger, named after the declaring type, shared by all instances.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly NamedPipeClient pipeClient;

        public TelemetryController(IPipeNameProvider pipeNameProvider)
        {
            // Every settings lookup made by this controller instance goes through this pipe
            // client.
            pipeClient = new NamedPipeClient(pipeNameProvider, NamedPipeServerConstants.Instance);
        }

        /// <summary>
        /// Receive a batch of telemetry events.
        /// Returns 200 OK even if telemetry is disabled to prevent client-side errors.
        /// </summary>
        [HttpPost("track")]
        public IActionResult Track([FromBody]TelemetryBatch batch)
        {
            try
            {
                // Validate batch
                if (batch == null)
                {
                    logger.Error("Received null batch in request body");
                    return BadRequest("Telemetry batch cannot be null");
                }

                // An empty Events list passes this check and, when telemetry is on, ends as
                // success with zero events processed.
                if (batch.Events == null)
                {
                    logger.Error("Received batch with null Events collection");
                    return BadRequest("Telemetry batch must contain Events array");
                }

                // The count includes null and invalid entries, so EventsReceived can be larger
                // than EventsProcessed.
                var totalEvents = batch.Events.Count;
                logger.Debug($"Received batch: {totalEvents} events from {batch.Source ?? "unknown"}, session {batch.SessionId ?? "unknown"}");

                // Check if telemetry is enabled (after receiving, so client-side debug logs still work)
                bool telemetryEnabled;
                // IsTelemetryEnabled already turns its own failures into false. This catch reports
                // "disabled" for anything that still escapes it.
                try
                {
                    telemetryEnabled = IsTelemetryEnabled();
                }
                catch (Exception ex)
                {
                    logger.Error($"Failed to check telemetry status via IPC: {ex.Message}", ex);
                    // If we can't check, assume disabled for safety
                    return Ok(new TelemetryTrackResponse
                    {
                        Status = "disabled",
                        EventsReceived = totalEvents,
                        EventsProcessed = 0
                    });
                }

                if (!telemetryEnabled)
                {
                    logger.Debug("Telemetry disabled by user setting, discarding batch");
                    return Ok(new TelemetryTrackResponse
                    {
                        Status = "disabled",
                        EventsReceived = totalEvents,
                        EventsProcessed = 0
                    });
                }

                // Process events
                try
                {
                    // A missing client is reported as "error", while an inactive one is reported
                    // as "disabled". Clients can use this to tell the two cases apart.
                    var client = TelemetryClientProvider.Current;
                    if (client == null)
                    {
                        logger.Error("TelemetryClient is null");
                        return Ok(new TelemetryTrackResponse
                        {
                            Status = "error",
                            EventsReceived = totalEvents,
                            EventsProcessed = 0
                        });
                    }

                    if (!TelemetryClientProvider.IsActive)
                    {
                        logger.Debug("TelemetryClient is not active, skipping");
                        return Ok(new TelemetryTrackResponse
                        {
                            Status = "disabled",
                            EventsReceived = totalEvents,
                            EventsProcessed = 0
                        });
                    }

                    var processed = 0;
                    var skipped = 0;

                    // Each event has its own try block, so one failing event does not stop the
                    // rest. Failures are counted in skipped.
                    foreach (var evt in batch.Events)
                    {
                        try
                        {
                            // Validate event
                            if (evt == null || string.IsNullOrWhiteSpace(evt.Title))
                            {
                                // Null events and events whose title is null or blank are counted
                                // as skipped and never reach the telemetry client.
                                skipped++;
                                continue;
                            }

                            // Merge properties with batch-level context
                            var eventProperties = evt.Properties ?? new Dictionary<string, string>();
                            // Metrics are copied into a new dictionary. Properties are not copied:
                            // when the event has them, the batch keys below are written into the
                            // event's own dictionary.
                            var eventMetrics = (evt.Metrics ?? new Dictionary<string, double>()).ToDictionary(
                                kvp => kvp.Key,
                                kvp => (double)kvp.Value);

                            // Add batch context as properties
                            eventProperties["Batch.Source"] = batch.Source ?? "unknown";
                            // The indexer assignment overwrites any client-sent keys with the same
                            // names, so the batch values always win.
                            eventProperties["Batch.SessionId"] = batch.SessionId ?? "unknown";
                            // A client timestamp is kept exactly as sent. A missing one becomes
                            // the server's current UTC time in the ISO 8601 round-trip ("o")
                            // format.
                            eventProperties["Event.Timestamp"] = evt.Timestamp ?? DateTime.UtcNow.ToString("o");

                            // Submit event
                            client.TrackEvent(evt.Title, eventProperties, eventMetrics);
                            processed++;
                        }
                        catch
                        {
                            // Silently skip individual event errors
                            skipped++;
                        }
                    }

                    // The count summary is logged only when at least one event was skipped.
                    if (skipped > 0)
                    {
                        logger.Debug($"Processed {processed}/{totalEvents} events ({skipped} skipped)");
                    }

                    return Ok(new TelemetryTrackResponse
                    {
                        Status = "success",
                        EventsReceived = totalEvents,
                        EventsProcessed = processed
                    });
                }
                catch (Exception ex)
                {
                    // Handles failures outside the per-event catch, such as accessing the
                    // provider. The response then reports zero events processed.
                    logger.Error($"Failed to process telemetry batch", ex);
                    return Ok(new TelemetryTrackResponse
                    {
                        Status = "error",
                        EventsReceived = totalEvents,
                        EventsProcessed = 0
                    });
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Unexpected exception in Track endpoint", ex);
                // Returns 500 with the exception message as the body.
                return StatusCode(500, ex.Message);
            }
        }

        /// <summary>
        /// Check current telemetry status from desktop settings via IPC
        /// </summary>
        [HttpGet("status")]
        public IActionResult GetStatus()
        {
            // IsTelemetryEnabled swallows its own errors and returns false. An unreachable pipe
            // therefore shows up here as Enabled false, not as an error response.
            var enabled = IsTelemetryEnabled();
            return Ok(new TelemetryStatusResponse
            {
                Enabled = enabled
            });
        }

        /// <summary>
        /// Check telemetry status by reading from desktop settings via IPC
        /// </summary>
        private bool IsTelemetryEnabled()
        {
            try
            {
                // The message sent is QUERY: followed by
                // {"RequestType":"GetSettingQuery","SettingName":"SendStatistics"}.
                var queryJson = JsonSerializer.Serialize(new
                {
                    RequestType = "GetSettingQuery",
                    SettingName = "SendStatistics"
                });

                var response = pipeClient.PushMessage($"QUERY:{queryJson}");

                // Any reply starting with ERR: is treated as telemetry being off.
                if (response.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    logger.Debug($"Settings query failed: {response}");
                    return false;
                }

                // A CONTENT: prefix is removed; otherwise the whole reply is parsed as JSON. For
                // example, CONTENT:{"value":"true"} is parsed as {"value":"true"}.
                var content = response.StartsWith("CONTENT:", StringComparison.Ordinal)
                    ? response.Substring("CONTENT:".Length)
                    : response;
                var result = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(content);
                // If the "value" key is missing, the indexer throws. If the value is not a JSON
                // string, GetString throws. Both exceptions reach the catch below and give false.
                // A JSON null value yields null, which becomes "false".
                var value = result?["value"].GetString() ?? "false";

                // bool.TryParse ignores case, so "True" enables telemetry. Text that does not
                // parse, such as "yes", counts as disabled.
                return bool.TryParse(value, out var isEnabled) && isEnabled;
            }
            catch (Exception ex)
            {
                logger.Debug($"Failed to check status via settings query: {ex.Message}");
                return false;
            }
        }
    }
}
