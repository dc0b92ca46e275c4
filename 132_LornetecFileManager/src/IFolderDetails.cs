/*
 * Describes one folder for JSON exchange: the same identity, display and audit fields as
 * IFileDetails, plus its children, a next-page token, search settings and a sub-classification.
 * Children are given as IItemLocator references, so each child's own details are not included.
 * ChildrenPreview is a list of plain object, whose entries Json.NET reads as raw JSON tokens.
 */
using System;
using Newtonsoft.Json;

namespace Lornetec.FileManager
{
    /// <summary>
    /// Kind is the only enum here that is not nullable, so it is always written; EFolderDetailsKind
    /// defines the single value "folder". SearchMode and SubKind are nullable and left out when
    /// unset, so a folder with SubKind null carries no "subKind" key. ModificationRestricted and
    /// ContentModificationRestricted are independent nullable flags. IsLocallySynced is separate
    /// from the LocallySynced sub-kind, and nothing here keeps those two consistent. NextPageToken
    /// and SearchMessage are plain strings that vanish from the output when null.
    /// </summary>
    public interface IFolderDetails
    {
        /// <summary>children</summary>
        [JsonProperty("children", NullValueHandling = NullValueHandling.Ignore)]
        System.Collections.Generic.List<IItemLocator> Children { get; set; }

        /// <summary>children preview</summary>
        [JsonProperty("childrenPreview", NullValueHandling = NullValueHandling.Ignore)]
        System.Collections.Generic.List<object> ChildrenPreview { get; set; }

        /// <summary>content modification restricted</summary>
        [JsonProperty("contentModificationRestricted", NullValueHandling = NullValueHandling.Ignore)]
        System.Nullable<bool> ContentModificationRestricted { get; set; }

        /// <summary>created</summary>
        [JsonProperty("created", NullValueHandling = NullValueHandling.Ignore)]
        string Created { get; set; }

        /// <summary>created by name</summary>
        [JsonProperty("createdByName", NullValueHandling = NullValueHandling.Ignore)]
        string CreatedByName { get; set; }

        /// <summary>display name</summary>
        [JsonProperty("displayName", NullValueHandling = NullValueHandling.Ignore)]
        string DisplayName { get; set; }

        /// <summary>id</summary>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        string Id { get; set; }

        /// <summary>is locally synced</summary>
        [JsonProperty("isLocallySynced", NullValueHandling = NullValueHandling.Ignore)]
        System.Nullable<bool> IsLocallySynced { get; set; }

        /// <summary>kind</summary>
        [JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
        EFolderDetailsKind Kind { get; set; }

        /// <summary>locator</summary>
        [JsonProperty("locator", NullValueHandling = NullValueHandling.Ignore)]
        IItemLocator Locator { get; set; }

        /// <summary>modification restricted</summary>
        [JsonProperty("modificationRestricted", NullValueHandling = NullValueHandling.Ignore)]
        System.Nullable<bool> ModificationRestricted { get; set; }

        /// <summary>modified</summary>
        [JsonProperty("modified", NullValueHandling = NullValueHandling.Ignore)]
        string Modified { get; set; }

        /// <summary>modified by name</summary>
        [JsonProperty("modifiedByName", NullValueHandling = NullValueHandling.Ignore)]
        string ModifiedByName { get; set; }

        /// <summary>next page token</summary>
        [JsonProperty("nextPageToken", NullValueHandling = NullValueHandling.Ignore)]
        string NextPageToken { get; set; }

        /// <summary>search message</summary>
        [JsonProperty("searchMessage", NullValueHandling = NullValueHandling.Ignore)]
        string SearchMessage { get; set; }

        /// <summary>search mode</summary>
        [JsonProperty("searchMode", NullValueHandling = NullValueHandling.Ignore)]
        System.Nullable<EFolderDetailsSearchMode> SearchMode { get; set; }

        /// <summary>sub kind</summary>
        [JsonProperty("subKind", NullValueHandling = NullValueHandling.Ignore)]
        System.Nullable<EFolderDetailsSubKind> SubKind { get; set; }
    }
}
