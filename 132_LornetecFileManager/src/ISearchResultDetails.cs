/*
 * Describes one entry in a provider listing or search result. It holds identity, display and audit
 * fields, the entry's own locator and its parent's locator, and, for an entry with contents, its
 * children and a token for fetching the next page. Every reference-typed or nullable member is
 * dropped from the JSON when null.
 */
namespace Lornetec.FileManager;
using System.Collections.Generic;
using Newtonsoft.Json;
public interface ISearchResultDetails
{
	[JsonProperty("children", NullValueHandling = NullValueHandling.Ignore)]
	List<IItemLocator> Children { get; set; }
	/// <summary>
	/// Elements are typed as object, so Json.NET writes each preview entry according to its runtime
	/// type.
	/// </summary>
	[JsonProperty("childrenPreview", NullValueHandling = NullValueHandling.Ignore)]
	List<object> ChildrenPreview { get; set; }
	[JsonProperty("created", NullValueHandling = NullValueHandling.Ignore)]
	string Created { get; set; }
	[JsonProperty("createdByName", NullValueHandling = NullValueHandling.Ignore)]
	string CreatedByName { get; set; }
	[JsonProperty("displayName", NullValueHandling = NullValueHandling.Ignore)]
	string DisplayName { get; set; }
	[JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
	string Id { get; set; }
	/// <summary>
	/// Kind is a non-nullable enum, so it is always serialized and the ignore setting has no effect
	/// on it.
	/// </summary>
	[JsonProperty("kind", NullValueHandling = NullValueHandling.Ignore)]
	ESearchResultDetailsKind Kind { get; set; }
	[JsonProperty("locator", NullValueHandling = NullValueHandling.Ignore)]
	IItemLocator Locator { get; set; }
	/// <summary>
	/// A null value is omitted, while false is written, so a reader sees a missing key rather than
	/// an explicit false.
	/// </summary>
	[JsonProperty("modificationRestricted", NullValueHandling = NullValueHandling.Ignore)]
	bool? ModificationRestricted { get; set; }
	[JsonProperty("modified", NullValueHandling = NullValueHandling.Ignore)]
	string Modified { get; set; }
	[JsonProperty("modifiedByName", NullValueHandling = NullValueHandling.Ignore)]
	string ModifiedByName { get; set; }
	[JsonProperty("nextPageToken", NullValueHandling = NullValueHandling.Ignore)]
	string NextPageToken { get; set; }
	[JsonProperty("parent", NullValueHandling = NullValueHandling.Ignore)]
	IItemLocator Parent { get; set; }
	[JsonProperty("query", NullValueHandling = NullValueHandling.Ignore)]
	string Query { get; set; }
}
