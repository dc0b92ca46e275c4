/*
 * An error payload with a single message string, omitted when null.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface ILogErrorEvent
{
	[JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
	string Message { get; set; }
}
