/*
 * Holds free-form metadata; Newtonsoft reads a JSON object or array here as a JObject or JArray.
 */
using Newtonsoft.Json;


namespace Lornetec.Metadata.WebHost
{
    public interface IScanEntryDto
    {
        //	"metadata": any
	[JsonProperty("metadata", NullValueHandling = NullValueHandling.Ignore)]
	object ? Metadata { get; set; }
}
}
