/*
 * Models an open request as one of two shapes, a location or a draft id. A union converter links
 * each subtype to the JSON property name of its one field, so a payload carries just one of these
 * keys.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;


namespace Lornetec.Bind.Types;


[JsonConverter(typeof(JsonUnionConverter<MatterOpenRequest>))]
[JsonUnionCase(typeof(MatterOpenRequestLocation),
	Property = "location")]
[JsonUnionCase(typeof(MatterOpenRequestDraftId),
	Property = "draftId")]
public abstract record class MatterOpenRequest;

public sealed record class MatterOpenRequestLocation: MatterOpenRequest
{
	[JsonPropertyName("location")]
	public required MatterLocationDto Location
	{
		get;
		init;
	}
}

public sealed record class MatterOpenRequestDraftId: MatterOpenRequest
{
	[JsonPropertyName("draftId")]
	public required string DraftId
	{
		get;
		init;
	}
}
