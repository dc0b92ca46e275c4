/*
 * Describes one step of a bulk save by request id and file name, along with saved and remaining
 * counts.
 */
using Newtonsoft.Json;


namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// Both counts are doubles because they map JSON numbers, so a count of 3 reads back as 3.0;
    /// they are always written, even when zero.
    /// </summary>
    public interface INetDocsBulkSaveContinueRequest
    {
        //	"requestId": string,
	[JsonProperty("requestId", NullValueHandling = NullValueHandling.Ignore)]
	string ? RequestId { get; set; }
	//	"fileName": string,
	[JsonProperty("fileName", NullValueHandling = NullValueHandling.Ignore)]
	string ? FileName { get; set; }
	//	"savedCount": number,
	[JsonProperty("savedCount", NullValueHandling = NullValueHandling.Ignore)]
	double SavedCount { get; set; }
	//	"remainingCount": number,
	[JsonProperty("remainingCount", NullValueHandling = NullValueHandling.Ignore)]
	double RemainingCount { get; set; }
}
}
