/*
 * Mount configuration whose only field is the locale string, omitted when null.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface IDeparturesConfig
{
	[JsonProperty("locale", NullValueHandling = NullValueHandling.Ignore)]
	string Locale { get; set; }
}
