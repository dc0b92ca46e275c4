/*
 * Describes where an item sits for a provider: a list of path segments plus an optional page
 * token, search query and version identifier, each left out of the JSON when null.
 */
namespace Lornetec.FileManager;
using System.Collections.Generic;
using Newtonsoft.Json;
public interface IItemLocator
{
	[JsonProperty("pageToken", NullValueHandling = NullValueHandling.Ignore)]
	string PageToken { get; set; }
	[JsonProperty("path", NullValueHandling = NullValueHandling.Ignore)]
	List<string> Path { get; set; }
	[JsonProperty("searchQuery", NullValueHandling = NullValueHandling.Ignore)]
	string SearchQuery { get; set; }
	[JsonProperty("versionIdentifier", NullValueHandling = NullValueHandling.Ignore)]
	string VersionIdentifier { get; set; }
}
