/*
 * Request that sets or clears the pinned flag on one matter location; both fields must be present.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;


namespace Lornetec.Bind.Types;


public sealed record class MatterPinRequest
{
	[JsonPropertyName("location")]
	public required MatterLocationDto Location
	{
		get;
		init;
	}

	[JsonPropertyName("pinned")]
	public required bool Pinned
	{
		get;
		init;
	}
}
