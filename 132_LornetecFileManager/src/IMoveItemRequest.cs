/*
 * Names a source locator and a destination locator under one shared providerId, so both ends of a
 * move belong to the same provider.
 */
namespace Lornetec.FileManager;
using Newtonsoft.Json;
public interface IMoveItemRequest
{
	[JsonProperty("destination", NullValueHandling = NullValueHandling.Ignore)]
	IItemLocator Destination { get; set; }
	[JsonProperty("providerId", NullValueHandling = NullValueHandling.Ignore)]
	string ProviderId { get; set; }
	[JsonProperty("source", NullValueHandling = NullValueHandling.Ignore)]
	IItemLocator Source { get; set; }
}
