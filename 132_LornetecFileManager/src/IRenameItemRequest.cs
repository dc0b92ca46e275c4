/*
 * Targets one item by its locator inside a provider, together with a name string; any null member
 * is left out of the JSON.
 */
namespace Lornetec.FileManager;
using Newtonsoft.Json;
public interface IRenameItemRequest
{
	[JsonProperty("item", NullValueHandling = NullValueHandling.Ignore)]
	IItemLocator Item { get; set; }
	[JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
	string Name { get; set; }
	[JsonProperty("providerId", NullValueHandling = NullValueHandling.Ignore)]
	string ProviderId { get; set; }
}
