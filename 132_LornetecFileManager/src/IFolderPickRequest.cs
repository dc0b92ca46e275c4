/*
 * Payload naming a folder by locator, together with the id of its provider.
 */
using Newtonsoft.Json;

namespace Lornetec.FileManager
{
    /// <summary>
    /// Both members are reference types, so either is omitted from the JSON when null.
    /// </summary>
    public interface IFolderPickRequest
    {
        /// <summary>folder</summary>
        [JsonProperty("folder", NullValueHandling = NullValueHandling.Ignore)]
        IItemLocator Folder { get; set; }

        /// <summary>provider id</summary>
        [JsonProperty("providerId", NullValueHandling = NullValueHandling.Ignore)]
        string ProviderId { get; set; }
    }
}
