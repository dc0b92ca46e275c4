/*
 * Lists every query the schema knows, one property per JSON key, with keys matching the sixteen
 * constants in FileManagerTransport.Queries. Members are ordered alphabetically by key, not in the
 * order the transport class declares them, so compare the two by key rather than by position when
 * adding one.
 */
using Newtonsoft.Json;

namespace Lornetec.FileManager
{
    /// <summary>
    /// All sixteen members are typed object, so the schema fixes only which query names exist and
    /// nothing about their payloads. Json.NET fills an object property with whatever JSON token it
    /// reads, such as a JObject for an object literal, and serializes any assigned value by its
    /// runtime type. Because each member is a reference type with null-ignoring, only queries that
    /// hold a value appear in the output. An instance with nothing set serializes to an empty JSON
    /// object.
    /// </summary>
    public interface IFileManagerSchemaQueries
    {
        /// <summary>bookmarks add</summary>
        [JsonProperty("bookmarks.add", NullValueHandling = NullValueHandling.Ignore)]
        object BookmarksAdd { get; set; }

        /// <summary>bookmarks get</summary>
        [JsonProperty("bookmarks.get", NullValueHandling = NullValueHandling.Ignore)]
        object BookmarksGet { get; set; }

        /// <summary>bookmarks remove</summary>
        [JsonProperty("bookmarks.remove", NullValueHandling = NullValueHandling.Ignore)]
        object BookmarksRemove { get; set; }

        /// <summary>file save</summary>
        [JsonProperty("file.save", NullValueHandling = NullValueHandling.Ignore)]
        object FileSave { get; set; }

        /// <summary>folder pick</summary>
        [JsonProperty("folder.pick", NullValueHandling = NullValueHandling.Ignore)]
        object FolderPick { get; set; }

        /// <summary>folder set last</summary>
        [JsonProperty("folder.setLast", NullValueHandling = NullValueHandling.Ignore)]
        object FolderSetLast { get; set; }

        /// <summary>item copy</summary>
        [JsonProperty("item.copy", NullValueHandling = NullValueHandling.Ignore)]
        object ItemCopy { get; set; }

        /// <summary>item create folder</summary>
        [JsonProperty("item.createFolder", NullValueHandling = NullValueHandling.Ignore)]
        object ItemCreateFolder { get; set; }

        /// <summary>item delete</summary>
        [JsonProperty("item.delete", NullValueHandling = NullValueHandling.Ignore)]
        object ItemDelete { get; set; }

        /// <summary>item get details</summary>
        [JsonProperty("item.getDetails", NullValueHandling = NullValueHandling.Ignore)]
        object ItemGetDetails { get; set; }

        /// <summary>item get parent</summary>
        [JsonProperty("item.getParent", NullValueHandling = NullValueHandling.Ignore)]
        object ItemGetParent { get; set; }

        /// <summary>item move</summary>
        [JsonProperty("item.move", NullValueHandling = NullValueHandling.Ignore)]
        object ItemMove { get; set; }

        /// <summary>item rename</summary>
        [JsonProperty("item.rename", NullValueHandling = NullValueHandling.Ignore)]
        object ItemRename { get; set; }

        /// <summary>provider get config</summary>
        [JsonProperty("provider.getConfig", NullValueHandling = NullValueHandling.Ignore)]
        object ProviderGetConfig { get; set; }

        /// <summary>recent get</summary>
        [JsonProperty("recent.get", NullValueHandling = NullValueHandling.Ignore)]
        object RecentGet { get; set; }

        /// <summary>selection select</summary>
        [JsonProperty("selection.select", NullValueHandling = NullValueHandling.Ignore)]
        object SelectionSelect { get; set; }
    }
}
