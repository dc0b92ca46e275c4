/*
 * Wraps the side-by-side markup scheme written under the "changes" key; it is omitted when null.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface ICustomizationsSimpleColorCustomization
{
	[JsonProperty("changes", NullValueHandling = NullValueHandling.Ignore)]
	ISideBySideMarkupScheme Changes { get; set; }
}
