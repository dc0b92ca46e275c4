/*
 * Turns a telemetry.track payload from the frontend into a title, string properties and numeric
 * metrics, then forwards them as a custom request through TrackInsightsPubSub.
 */
using Lornetec.ExceptionHandling;
using Lornetec.WebFrame.Abstractions.Settings;
using Lornetec.WebFrame.Abstractions.Transport;
using log4net;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers;

/// <summary>
/// Handles telemetry events forwarded from the frontend via the WebFrame command channel.
/// Forwards events to the Application Insights pipeline.
/// </summary>
public class TelemetryCommandHandler(TransportHost transport, SettingsBinder binder, ILog log)
    : CommandHandlerBase(transport, binder, log)
{
    public override void Register()
    {
        Transport.OnCommand("telemetry.track", HandleTrack);
    }

    private void HandleTrack(JToken? payload)
    {
        try
        {
            // A missing payload or title is recorded as unknown instead of being rejected.
            string title = (string?)payload?["title"] ?? "unknown";
            var properties = new Dictionary<string, string>();
            var metrics = new Dictionary<string, double>();

            JToken? props = payload?["properties"];
            if (props is not null)
            {
                // Only name/value pairs of a JSON object are read. Array elements are not
                // JProperty and are skipped, and a repeated name keeps its last value.
                foreach (JToken prop in props)
                {
                    if (prop is JProperty jp)
                    {
                        properties[jp.Name] = jp.Value?.ToString() ?? "";
                    }
                }
            }

            JToken? ms = payload?["metrics"];
            if (ms is not null)
            {
                foreach (JToken m in ms)
                {
                    if (m is JProperty jp)
                    {
                        // A metric whose value does not parse as a double is dropped: 7 is kept,
                        // fast is skipped.
                        if (double.TryParse(jp.Value?.ToString(), out double dbl))
                        {
                            metrics[jp.Name] = dbl;
                        }
                    }
                }
            }

            Log.Debug($"[telemetry] {title} props={properties.Count} metrics={metrics.Count}");

            TrackInsightsPubSub.Instance.TrackCustomRequest(
                new LoggingDto(title, properties, metrics));
        }
        catch (Exception ex)
        {
            // Any parsing or forwarding exception drops the event with a warning and does not
            // leave the handler.
            Log.Warn("Failed to process telemetry event", ex);
        }
    }
}
