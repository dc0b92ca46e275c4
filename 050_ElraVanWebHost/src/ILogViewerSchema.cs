/*
 * Uses the same four-part layout as IDeparturesSchema, but here state is typed as
 * ILogViewerSchemaState and only queries stays object.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface ILogViewerSchema
{
	[JsonProperty(
		"commands",
		NullValueHandling = NullValueHandling.Ignore)]
	ILogViewerSchemaCommands Commands { get; set; }

	[JsonProperty(
		"events",
		NullValueHandling = NullValueHandling.Ignore)]
	ILogViewerSchemaEvents Events { get; set; }

	[JsonProperty(
		"queries",
		NullValueHandling = NullValueHandling.Ignore)]
	object Queries { get; set; }

	[JsonProperty("state", NullValueHandling = NullValueHandling.Ignore)]
	ILogViewerSchemaState State { get; set; }
}
