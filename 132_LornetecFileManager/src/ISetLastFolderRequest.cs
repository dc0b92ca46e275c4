namespace Lornetec.FileManager;
using Newtonsoft.Json;
/// <summary>
/// Records the last folder visited for the named provider.
/// </summary>
public interface ISetLastFolderRequest
{
	[JsonProperty("folder", NullValueHandling = NullValueHandling.Ignore)]
	IItemLocator Folder { get; set; }
	[JsonProperty("providerId", NullValueHandling = NullValueHandling.Ignore)]
	string ProviderId { get; set; }
}
