/*
 * Bundles a destination locator, a name, a provider id and a local file path into one request, and
 * drops whichever of these are null when serialized.
 */
namespace Lornetec.FileManager;
using Newtonsoft.Json;
public interface ISaveRequest
{
	[JsonProperty("destination", NullValueHandling = NullValueHandling.Ignore)]
	IItemLocator Destination { get; set; }
	[JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
	string Name { get; set; }
	[JsonProperty("providerId", NullValueHandling = NullValueHandling.Ignore)]
	string ProviderId { get; set; }
	[JsonProperty("saveFileLocalPath", NullValueHandling = NullValueHandling.Ignore)]
	string SaveFileLocalPath { get; set; }
}
