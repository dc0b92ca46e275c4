/*
 * Describes one file item for JSON exchange: identity, display and audit fields, size, and
 * references to linked items and versions. Related items are carried as IItemLocator lists rather
 * than as nested details, so their details are not included here.
 */
using System;
using Newtonsoft.Json;

namespace Lornetec.FileManager
{
    /// <summary>
    /// Bytes and Kind are value types and are always written, even with null-ignoring.
    /// ModificationRestricted is nullable and drops out of the JSON when unset. Created and
    /// Modified are plain strings, so deserialization does no date parsing or format checking. Many
    /// property names and JSON keys repeat those of IFolderDetails, but nothing links the two
    /// interfaces.
    /// </summary>
    public interface IFileDetails
    {
        /// <summary>file size</summary>
        [JsonProperty("bytes", NullValueHandling = NullValueHandling.Ignore)]
        double Bytes { get; set; }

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

        /// <summary>kind</summary>
        [JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
        EFileDetailsKind Kind { get; set; }

        /// <summary>linked items</summary>
        [JsonProperty("linked", NullValueHandling = NullValueHandling.Ignore)]
        System.Collections.Generic.List<IItemLocator> Linked { get; set; }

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

        /// <summary>versions</summary>
        [JsonProperty("versions", NullValueHandling = NullValueHandling.Ignore)]
        System.Collections.Generic.List<IItemLocator> Versions { get; set; }
    }
}
