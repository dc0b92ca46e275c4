/*
 * Describes a provider for display by its id, label and icon source, with each string omitted from
 * the JSON when null.
 */
namespace Lornetec.FileManager;
using Newtonsoft.Json;
public interface IProviderDetails
{
	[JsonProperty("iconSrc", NullValueHandling = NullValueHandling.Ignore)]
	string IconSrc { get; set; }
	[JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
	string Id { get; set; }
	[JsonProperty("label", NullValueHandling = NullValueHandling.Ignore)]
	string Label { get; set; }
}
