/*
 * A cell-level style with one highlight color string, omitted when null.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface IInlineMarkupSchemeCellStyle
{
	[JsonProperty(
		"highlightColor",
		NullValueHandling = NullValueHandling.Ignore)]
	string HighlightColor { get; set; }
}
