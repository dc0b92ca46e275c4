/*
 * Pairs an item locator with a provider id; either member is omitted from the JSON when it is
 * null.
 */
namespace Lornetec.FileManager;
using Newtonsoft.Json;
public interface IItemRequest
{
	[JsonProperty("item", NullValueHandling = NullValueHandling.Ignore)]
	IItemLocator Item { get; set; }
	[JsonProperty("providerId", NullValueHandling = NullValueHandling.Ignore)]
	string ProviderId { get; set; }
}
