/*
 * A text-level style made of two color strings and four nullable enum decorations. Each is
 * optional, so an unset decoration is left out of the JSON instead of being written as the enum's
 * default member.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface IInlineMarkupSchemeTextStyle
{
	[JsonProperty(
		"emphasis",
		NullValueHandling = NullValueHandling.Ignore)]
	EInlineMarkupSchemeTextStyleEmphasis? Emphasis { get; set; }

	[JsonProperty(
		"highlightColor",
		NullValueHandling = NullValueHandling.Ignore)]
	string HighlightColor { get; set; }

	[JsonProperty(
		"strikethrough",
		NullValueHandling = NullValueHandling.Ignore)]
	EInlineMarkupSchemeTextStyleStrikethrough? Strikethrough { get; set; }

	/// <summary>
	/// Color values are plain strings; no format is checked here.
	/// </summary>
	[JsonProperty(
		"textColor",
		NullValueHandling = NullValueHandling.Ignore)]
	string TextColor { get; set; }

	[JsonProperty(
		"underline",
		NullValueHandling = NullValueHandling.Ignore)]
	EInlineMarkupSchemeTextStyleUnderline? Underline { get; set; }

	[JsonProperty(
		"weight",
		NullValueHandling = NullValueHandling.Ignore)]
	EInlineMarkupSchemeTextStyleWeight? Weight { get; set; }
}
