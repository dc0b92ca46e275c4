/*
 * Lists command names as JSON keys. Dotted keys such as "app.ready" cannot be C# identifiers, so
 * JsonProperty maps each one to a PascalCase property. Every payload is typed object, so no
 * argument shape is fixed here.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface IDeparturesSchemaCommands
{
	[JsonProperty("app.ready", NullValueHandling = NullValueHandling.Ignore)]
	object AppReady { get; set; }

	[JsonProperty(
		"departures.export",
		NullValueHandling = NullValueHandling.Ignore)]
	object DeparturesExport { get; set; }

	[JsonProperty(
		"departures.nextSteps.trigger",
		NullValueHandling = NullValueHandling.Ignore)]
	object DeparturesNextStepsTrigger { get; set; }

	[JsonProperty(
		"departures.openCell",
		NullValueHandling = NullValueHandling.Ignore)]
	object DeparturesOpenCell { get; set; }

	[JsonProperty(
		"departures.openLauncher",
		NullValueHandling = NullValueHandling.Ignore)]
	object DeparturesOpenLauncher { get; set; }

	[JsonProperty(
		"departures.recompare",
		NullValueHandling = NullValueHandling.Ignore)]
	object DeparturesRecompare { get; set; }

	/// <summary>
	/// Null commands are omitted, so a serialized instance shows only the commands that were given
	/// a value.
	/// </summary>
	[JsonProperty(
		"departures.setProfile",
		NullValueHandling = NullValueHandling.Ignore)]
	object DeparturesSetProfile { get; set; }
}
