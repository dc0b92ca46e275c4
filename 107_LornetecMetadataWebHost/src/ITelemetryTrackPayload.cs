/*
 * Shapes a telemetry event for JSON: a title plus two string-to-string maps, one for properties
 * and one for metrics.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lornetec.Metadata.WebHost
{
    public interface ITelemetryTrackPayload
    {
        /// <summary>
        /// Metric values are typed as strings like the properties, so numeric values have to be
        /// turned into text before they go in.
        /// </summary>
        [JsonPropertyAttribute("metrics", NullValueHandling = NullValueHandling.Ignore)]
        Dictionary<string, string> Metrics
        {
            get;
            set;
        }
        [JsonPropertyAttribute("properties", NullValueHandling = NullValueHandling.Ignore)]
        Dictionary<string, string> Properties
        {
            get;
            set;
        }
        [JsonPropertyAttribute("title", NullValueHandling = NullValueHandling.Ignore)]
        string Title
        {
            get;
            set;
        }
    }
}
