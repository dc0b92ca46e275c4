/*
 * Lists event keys, each mapped from a dotted name to a PascalCase property. Only setDataLink has
 * a typed payload; the rest are object.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface IDeparturesSchemaEvents
{
	[JsonProperty(
		"departures.rerunFailed",
		NullValueHandling = NullValueHandling.Ignore)]
	object DeparturesRerunFailed { get; set; }

	/// <summary>
	/// Its payload holds a single link string, which is also omitted when null.
	/// </summary>
	[JsonProperty(
		"departures.setDataLink",
		NullValueHandling = NullValueHandling.Ignore)]
	IDeparturesSetDataLinkEvent DeparturesSetDataLink { get; set; }

	[JsonProperty(
		"departures.setNextSteps",
		NullValueHandling = NullValueHandling.Ignore)]
	object DeparturesSetNextSteps { get; set; }

	[JsonProperty(
		"departures.setProfiles",
		NullValueHandling = NullValueHandling.Ignore)]
	object DeparturesSetProfiles { get; set; }

	[JsonProperty(
		"departures.setStatusTags",
		NullValueHandling = NullValueHandling.Ignore)]
	object DeparturesSetStatusTags { get; set; }
}
