/*
 * Maps each command key to its payload type; the keys equal the FileManagerTransport.Commands
 * values.
 */
using Newtonsoft.Json;

namespace Lornetec.FileManager
{
    /// <summary>
    /// Only log.event has a typed payload, ILogEventPayload. The other two entries are object and
    /// take any JSON token.
    /// </summary>
    public interface IFileManagerSchemaCommands
    {
        /// <summary>payload is not specified</summary>
        [JsonProperty("app.ready", NullValueHandling = NullValueHandling.Ignore)]
        object AppReady { get; set; }

        /// <summary>payload is not specified</summary>
        [JsonProperty("fileManager.close", NullValueHandling = NullValueHandling.Ignore)]
        object FileManagerClose { get; set; }

        /// <summary>log event</summary>
        [JsonProperty("log.event", NullValueHandling = NullValueHandling.Ignore)]
        ILogEventPayload LogEvent { get; set; }
    }
}
