/*
 * Reports progress for one path as current and total counts, both doubles mapped from JSON numbers
 * and always serialized, even when zero.
 */
using Newtonsoft.Json;


namespace Lornetec.Metadata.WebHost
{
    public interface IProgressEvent
    {
        //	"path": string,
	[JsonProperty("path", NullValueHandling = NullValueHandling.Ignore)]
	string ? Path { get; set; }
	//	"current": number,
	[JsonProperty("current", NullValueHandling = NullValueHandling.Ignore)]
	double Current { get; set; }
	//	"total": number,
	[JsonProperty("total", NullValueHandling = NullValueHandling.Ignore)]
	double Total { get; set; }
}
}
