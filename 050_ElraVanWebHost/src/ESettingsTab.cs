/*
 * Settings tabs that Newtonsoft.Json reads and writes as their EnumMember strings, so SideBySide
 * becomes "side-by-side", not a name or number.
 */
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ElraVan.WebHost;

/// <summary>
/// Editing a Value string changes the JSON text, while renaming a member does not.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum ESettingsTab
{
	[EnumMember(Value = "viewer")]
	Viewer,

	[EnumMember(Value = "general")]
	General,

	[EnumMember(Value = "side-by-side")]
	SideBySide,

	[EnumMember(Value = "add-ins")]
	AddIns,

	[EnumMember(Value = "licensing")]
	Licensing,

	[EnumMember(Value = "preview")]
	Preview,

	[EnumMember(Value = "quick-compare")]
	QuickCompare,

	[EnumMember(Value = "preferences")]
	Preferences
}
