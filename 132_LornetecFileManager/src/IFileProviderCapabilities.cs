/*
 * Feature switches held in IFileProviderConfig.Capabilities, one bool per feature, ranging from
 * bookmarks and recent items to save, select, search and versioning. The members are declared
 * alphabetically by JSON key.
 */
using Newtonsoft.Json;

namespace Lornetec.FileManager
{
    /// <summary>
    /// All twelve flags are plain bool, so null-ignoring never removes them. A new implementation
    /// with auto-properties serializes every flag as false. When reading JSON, a missing key leaves
    /// the property at whatever value the instance already holds. Some flags share a verb with a
    /// query name in FileManagerTransport.Queries, such as EnableRename with item.rename, but
    /// nothing in these types ties them together.
    /// </summary>
    public interface IFileProviderCapabilities
    {
        /// <summary>enables bookmarked items</summary>
        [JsonProperty("enableBookmarkedItems", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableBookmarkedItems { get; set; }

        /// <summary>enables copy</summary>
        [JsonProperty("enableCopy", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableCopy { get; set; }

        /// <summary>enables create folder</summary>
        [JsonProperty("enableCreateFolder", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableCreateFolder { get; set; }

        /// <summary>enables delete</summary>
        [JsonProperty("enableDelete", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableDelete { get; set; }

        /// <summary>enables linked items</summary>
        [JsonProperty("enableLinkedItems", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableLinkedItems { get; set; }

        /// <summary>enables move</summary>
        [JsonProperty("enableMove", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableMove { get; set; }

        /// <summary>enables recent items</summary>
        [JsonProperty("enableRecentItems", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableRecentItems { get; set; }

        /// <summary>enables rename</summary>
        [JsonProperty("enableRename", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableRename { get; set; }

        /// <summary>enables save</summary>
        [JsonProperty("enableSave", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableSave { get; set; }

        /// <summary>enables search</summary>
        [JsonProperty("enableSearch", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableSearch { get; set; }

        /// <summary>enables select</summary>
        [JsonProperty("enableSelect", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableSelect { get; set; }

        /// <summary>enables versioning</summary>
        [JsonProperty("enableVersioning", NullValueHandling = NullValueHandling.Ignore)]
        bool EnableVersioning { get; set; }
    }
}
