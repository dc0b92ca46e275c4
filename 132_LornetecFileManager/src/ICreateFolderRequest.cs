using Newtonsoft.Json;

namespace Lornetec.FileManager
{
    /// <summary>
    /// Payload of the item.createFolder query.
    /// </summary>
    public interface ICreateFolderRequest
    {
        /// <summary>destination</summary>
        [JsonProperty("destination", NullValueHandling = NullValueHandling.Ignore)]
        IItemLocator Destination { get; set; }

        /// <summary>folder name</summary>
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        string Name { get; set; }

        /// <summary>Id of Provider within whose scope the item named exists</summary>
        [JsonProperty("providerId", NullValueHandling = NullValueHandling.Ignore)]
        string ProviderId { get; set; }
    }
}
