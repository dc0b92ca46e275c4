/*
 * A log content payload. IsAppend is a plain bool, so it is always written, even when false.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface ILogContentEvent
{
	[JsonProperty("content", NullValueHandling = NullValueHandling.Ignore)]
	string Content { get; set; }

	[JsonProperty("isAppend", NullValueHandling = NullValueHandling.Ignore)]
	bool IsAppend { get; set; }
}
