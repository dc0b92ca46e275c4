/*
 * Carries a RequestId string and two bool choices, ContinueWithRemaining and ApplyToRemaining,
 * under camel-case JSON keys.
 */
using Newtonsoft.Json;


namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// Both bools are non-nullable, so a false value is still written to the JSON.
    /// </summary>
    public interface INetDocsBulkSaveContinueResultPayload
    {
        //	"requestId": string,
	[JsonProperty("requestId", NullValueHandling = NullValueHandling.Ignore)]
	string ? RequestId { get; set; }
	//	"continueWithRemaining": boolean,
	[JsonProperty("continueWithRemaining", NullValueHandling = NullValueHandling.Ignore)]
	bool ContinueWithRemaining { get; set; }
	//	"applyToRemaining": boolean,
	[JsonProperty("applyToRemaining", NullValueHandling = NullValueHandling.Ignore)]
	bool ApplyToRemaining { get; set; }
}
}
