/*
 * Describes the top-level JSON configuration, nesting auth, customizations and persisted values
 * beside URL strings and flags. Every property uses NullValueHandling.Ignore, so an unset
 * reference or nullable value writes no key at all.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface IConfig
{
	[JsonProperty("auth", NullValueHandling = NullValueHandling.Ignore)]
	IAuth Auth { get; set; }

	[JsonProperty(
		"customizations",
		NullValueHandling = NullValueHandling.Ignore)]
	ICustomizations Customizations { get; set; }

	/// <summary>
	/// Exists is a plain bool, so Ignore never applies: it is always written, as false when never
	/// set.
	/// </summary>
	[JsonProperty("exists", NullValueHandling = NullValueHandling.Ignore)]
	bool Exists { get; set; }

	[JsonProperty(
		"exportUrl",
		NullValueHandling = NullValueHandling.Ignore)]
	string ExportUrl { get; set; }

	/// <summary>
	/// Unlike Exists this is nullable, so an unset value stays distinct from false and is left out
	/// of the JSON.
	/// </summary>
	[JsonProperty(
		"isDesktop",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? IsDesktop { get; set; }

	[JsonProperty(
		"metadataUrl",
		NullValueHandling = NullValueHandling.Ignore)]
	string MetadataUrl { get; set; }

	[JsonProperty(
		"pdfJsCmapsUrl",
		NullValueHandling = NullValueHandling.Ignore)]
	string PdfJsCmapsUrl { get; set; }

	[JsonProperty(
		"pdfJsStandardFontsUrl",
		NullValueHandling = NullValueHandling.Ignore)]
	string PdfJsStandardFontsUrl { get; set; }

	[JsonProperty(
		"persistedValues",
		NullValueHandling = NullValueHandling.Ignore)]
	IPersistedViewerValues PersistedValues { get; set; }

	[JsonProperty(
		"profileName",
		NullValueHandling = NullValueHandling.Ignore)]
	string ProfileName { get; set; }

	[JsonProperty(
		"rememberViewerFilters",
		NullValueHandling = NullValueHandling.Ignore)]
	bool? RememberViewerFilters { get; set; }
}
