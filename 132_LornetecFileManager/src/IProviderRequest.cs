/*
 * Identifies a provider by id alone; a null id is left out of the JSON.
 */
namespace Lornetec.FileManager;
using Newtonsoft.Json;
public interface IProviderRequest
{
	[JsonProperty("providerId", NullValueHandling = NullValueHandling.Ignore)]
	string ProviderId { get; set; }
}
