/*
 * Holds three untyped slots for app menu parts; each is an object, so any JSON shape serializes,
 * and a null slot is left out.
 */
namespace ElraVan.WebHost;

using Newtonsoft.Json;

public interface IComponentOverrides
{
	[JsonProperty(
		"AppMenuCenterTop",
		NullValueHandling = NullValueHandling.Ignore)]
	object AppMenuCenterTop { get; set; }

	[JsonProperty("AppMenuLeft", NullValueHandling = NullValueHandling.Ignore)]
	object AppMenuLeft { get; set; }

	[JsonProperty("AppMenuRight", NullValueHandling = NullValueHandling.Ignore)]
	object AppMenuRight { get; set; }
}
