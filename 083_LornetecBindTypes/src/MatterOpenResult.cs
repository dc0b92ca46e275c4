/*
 * Result record holding one required session object under the JSON key session.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;


namespace Lornetec.Bind.Types;


public sealed record class MatterOpenResult
{
	[JsonPropertyName("session")]
	public required SessionDto Session
	{
		get;
		init;
	}
}
