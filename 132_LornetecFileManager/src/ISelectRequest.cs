namespace Lornetec.FileManager;
using System.Collections.Generic;
using Newtonsoft.Json;
/// <summary>
/// Selection request; a null list is omitted, while an empty list serializes as [].
/// </summary>
public interface ISelectRequest
{
	[JsonProperty("providerId", NullValueHandling = NullValueHandling.Ignore)]
	string ProviderId { get; set; }
	[JsonProperty("selection", NullValueHandling = NullValueHandling.Ignore)]
	List<IItemLocator> Selection { get; set; }
}
