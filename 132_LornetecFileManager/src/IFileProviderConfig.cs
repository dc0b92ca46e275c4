/*
 * Per-provider settings: a provider name, its capability flags and a root locator.
 */
using Newtonsoft.Json;

namespace Lornetec.FileManager
{
    /// <summary>
    /// RootLocator is a list of strings, unlike the IItemLocator values used for locators in
    /// IFileDetails and IFolderDetails. All three members are reference types and are omitted when
    /// null.
    /// </summary>
    public interface IFileProviderConfig
    {
        /// <summary>provider capabilities</summary>
        [JsonProperty("capabilities", NullValueHandling = NullValueHandling.Ignore)]
        IFileProviderCapabilities Capabilities { get; set; }

        /// <summary>provider name</summary>
        [JsonProperty("providerName", NullValueHandling = NullValueHandling.Ignore)]
        string ProviderName { get; set; }

        /// <summary>root locator</summary>
        [JsonProperty("rootLocator", NullValueHandling = NullValueHandling.Ignore)]
        System.Collections.Generic.List<string> RootLocator { get; set; }
    }
}
