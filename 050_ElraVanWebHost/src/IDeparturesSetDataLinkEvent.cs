/*
 * An event payload carrying one link string, written under "link" and dropped when null.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface IDeparturesSetDataLinkEvent
{
	[JsonProperty("link", NullValueHandling = NullValueHandling.Ignore)]
	string Link { get; set; }
}
