/*
 * Describes one stored version of an item: its size, audit fields, identity, whether it is
 * current, and its own and parent locators. It follows the search result shape but adds a byte
 * count and a separate version display name.
 */
namespace Lornetec.FileManager;
using Newtonsoft.Json;
public interface IVersionDetails
{
	/// <summary>
	/// Bytes is a plain double, so it is always written and appears as 0 when never set.
	/// </summary>
	[JsonProperty("bytes", NullValueHandling = NullValueHandling.Ignore)]
	double Bytes { get; set; }
	[JsonProperty("created", NullValueHandling = NullValueHandling.Ignore)]
	string Created { get; set; }
	[JsonProperty("createdByName", NullValueHandling = NullValueHandling.Ignore)]
	string CreatedByName { get; set; }
	[JsonProperty("displayName", NullValueHandling = NullValueHandling.Ignore)]
	string DisplayName { get; set; }
	[JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
	string Id { get; set; }
	/// <summary>
	/// When null the isCurrent key is omitted entirely instead of being written as false.
	/// </summary>
	[JsonProperty("isCurrent", NullValueHandling = NullValueHandling.Ignore)]
	bool? IsCurrent { get; set; }
	/// <summary>
	/// A non-nullable enum, so it is always present in the JSON.
	/// </summary>
	[JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
	EVersionDetailsKind Kind { get; set; }
	[JsonProperty("locator", NullValueHandling = NullValueHandling.Ignore)]
	IItemLocator Locator { get; set; }
	[JsonProperty("modificationRestricted", NullValueHandling = NullValueHandling.Ignore)]
	bool? ModificationRestricted { get; set; }
	[JsonProperty("modified", NullValueHandling = NullValueHandling.Ignore)]
	string Modified { get; set; }
	[JsonProperty("modifiedByName", NullValueHandling = NullValueHandling.Ignore)]
	string ModifiedByName { get; set; }
	[JsonProperty("parent", NullValueHandling = NullValueHandling.Ignore)]
	IItemLocator Parent { get; set; }
	[JsonProperty("versionDisplayName", NullValueHandling = NullValueHandling.Ignore)]
	string VersionDisplayName { get; set; }
}
