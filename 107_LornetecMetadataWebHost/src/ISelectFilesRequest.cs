/*
 * Carries one EFilesSource value, which as an enum is always serialized.
 */
using Newtonsoft.Json;


namespace Lornetec.Metadata.WebHost
{
    public interface ISelectFilesRequest
    {
        //	"source": "EFilesSource"
	[JsonProperty("source", NullValueHandling = NullValueHandling.Ignore)]
	EFilesSource Source { get; set; }
}
}
