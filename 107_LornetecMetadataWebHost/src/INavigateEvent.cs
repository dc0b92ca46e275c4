/*
 * Wraps one ENavigationTarget value under the destination key; as an enum, it is always
 * serialized.
 */
using Newtonsoft.Json;


namespace Lornetec.Metadata.WebHost
{
    public interface INavigateEvent
    {
        //	"destination": "ENavigationTarget",
	[JsonProperty("destination", NullValueHandling = NullValueHandling.Ignore)]
	ENavigationTarget Destination { get; set; }
}
}
