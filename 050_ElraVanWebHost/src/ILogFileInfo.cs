/*
 * Identifies a log file by key and name strings; either one is omitted when null.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface ILogFileInfo
{
	[JsonProperty("key", NullValueHandling = NullValueHandling.Ignore)]
	string Key { get; set; }

	[JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
	string Name { get; set; }
}
