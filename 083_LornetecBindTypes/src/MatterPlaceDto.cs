/*
 * Pairs a required tab with an optional bundle id, which is left out of the JSON when it is null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;


namespace Lornetec.Bind.Types;


public sealed record class MatterPlaceDto
{
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("bundleId")]
	public string? BundleId
	{
		get;
		init;
	}

	[JsonPropertyName("tab")]
	public required MatterTab Tab
	{
		get;
		init;
	}
}
