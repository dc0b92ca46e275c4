/*
 * An error description with three optional strings for detail, header and message; any one left
 * null is omitted from the JSON.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface IErrorType
{
	[JsonProperty("detail", NullValueHandling = NullValueHandling.Ignore)]
	string Detail { get; set; }

	[JsonProperty("header", NullValueHandling = NullValueHandling.Ignore)]
	string Header { get; set; }

	[JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
	string Message { get; set; }
}
