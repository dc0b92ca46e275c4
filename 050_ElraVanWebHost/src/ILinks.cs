/*
 * Collects named link strings: left and right inputs, per-format outputs, inline views, data,
 * summary, change list and scroll maps. Each is independent and null links are omitted, so the
 * JSON lists only the links that are set.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface ILinks
{
	[JsonProperty(
		"changelist",
		NullValueHandling = NullValueHandling.Ignore)]
	string Changelist { get; set; }

	[JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
	string Data { get; set; }

	[JsonProperty("docx", NullValueHandling = NullValueHandling.Ignore)]
	string Docx { get; set; }

	[JsonProperty("inline", NullValueHandling = NullValueHandling.Ignore)]
	string Inline { get; set; }

	[JsonProperty(
		"inlineWorkbook",
		NullValueHandling = NullValueHandling.Ignore)]
	string InlineWorkbook { get; set; }

	[JsonProperty("left", NullValueHandling = NullValueHandling.Ignore)]
	string Left { get; set; }

	/// <summary>
	/// There are three scroll-map links: a general one plus two mapping original or modified to
	/// inline. SetScrollMap takes a single link together with a document-context pair.
	/// </summary>
	[JsonProperty(
		"modifiedToInlineScrollmap",
		NullValueHandling = NullValueHandling.Ignore)]
	string ModifiedToInlineScrollmap { get; set; }

	[JsonProperty(
		"originalToInlineScrollmap",
		NullValueHandling = NullValueHandling.Ignore)]
	string OriginalToInlineScrollmap { get; set; }

	[JsonProperty("pptx", NullValueHandling = NullValueHandling.Ignore)]
	string Pptx { get; set; }

	[JsonProperty("right", NullValueHandling = NullValueHandling.Ignore)]
	string Right { get; set; }

	[JsonProperty(
		"scrollmap",
		NullValueHandling = NullValueHandling.Ignore)]
	string Scrollmap { get; set; }

	[JsonProperty("summary", NullValueHandling = NullValueHandling.Ignore)]
	string Summary { get; set; }

	[JsonProperty("xlsx", NullValueHandling = NullValueHandling.Ignore)]
	string Xlsx { get; set; }
}
