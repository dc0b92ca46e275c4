/*
 * Holds who has a lock and since when; both string fields must be set.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;


namespace Lornetec.Bind.Types;


public sealed record class MatterLockDto
{
	[JsonPropertyName("by")]
	public required string By
	{
		get;
		init;
	}

	[JsonPropertyName("since")]
	public required string Since
	{
		get;
		init;
	}
}
