/*
 * Asks for a location to be picked. Only the purpose is required. The origin, folder and suggested
 * name are optional, and each is left out of the written JSON when it is null, so only the hints
 * that were set are sent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;


namespace Lornetec.Bind.Types;


public sealed record class MatterPickLocationRequest
{
	[JsonPropertyName("purpose")]
	public required MatterPickLocationRequestPurpose Purpose
	{
		get;
		init;
	}

	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("from")]
	public MatterPickLocationRequestFrom? From
	{
		get;
		init;
	}

	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("folder")]
	public string? Folder
	{
		get;
		init;
	}

	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	[JsonPropertyName("suggestedName")]
	public string? SuggestedName
	{
		get;
		init;
	}
}
