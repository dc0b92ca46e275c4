/*
 * Groups the message contract under commands, events, queries and state keys; only commands and
 * events are typed, while queries and state stay object.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface IDeparturesSchema
{
	[JsonProperty(
		"commands",
		NullValueHandling = NullValueHandling.Ignore)]
	IDeparturesSchemaCommands Commands { get; set; }

	[JsonProperty(
		"events",
		NullValueHandling = NullValueHandling.Ignore)]
	IDeparturesSchemaEvents Events { get; set; }

	[JsonProperty(
		"queries",
		NullValueHandling = NullValueHandling.Ignore)]
	object Queries { get; set; }

	[JsonProperty("state", NullValueHandling = NullValueHandling.Ignore)]
	object State { get; set; }
}
