/*
 * Holds shortcut strings for moving to the next and previous operation; either one is omitted when
 * null.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface IKeyboardShortcuts
{
	[JsonProperty(
		"nextOperation",
		NullValueHandling = NullValueHandling.Ignore)]
	string NextOperation { get; set; }

	[JsonProperty(
		"previousOperation",
		NullValueHandling = NullValueHandling.Ignore)]
	string PreviousOperation { get; set; }
}
