/*
 * Top-level JSON schema grouping the message definitions under "commands", "events", "queries" and
 * "state".
 */
using Newtonsoft.Json;

namespace Lornetec.FileManager
{
    /// <summary>
    /// Only Commands and Queries are typed. Events and State are plain object, so Json.NET accepts
    /// any JSON there and performs no shape checking.
    /// </summary>
    public interface IFileManagerSchema
    {
        /// <summary>commands</summary>
        [JsonProperty("commands", NullValueHandling = NullValueHandling.Ignore)]
        IFileManagerSchemaCommands Commands { get; set; }

        /// <summary>events</summary>
        [JsonProperty("events", NullValueHandling = NullValueHandling.Ignore)]
        object Events { get; set; }

        /// <summary>queries</summary>
        [JsonProperty("queries", NullValueHandling = NullValueHandling.Ignore)]
        IFileManagerSchemaQueries Queries { get; set; }

        /// <summary>state</summary>
        [JsonProperty("state", NullValueHandling = NullValueHandling.Ignore)]
        object State { get; set; }
    }
}
