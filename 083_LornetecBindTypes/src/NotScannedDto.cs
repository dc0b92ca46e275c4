/*
 * Records a document that was not scanned, identified by id and title, with the reason it was
 * skipped and optional details.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record NotScannedDto
{
	[JsonPropertyName("documentId")]
	public required string DocumentId { get; init; }

	[JsonPropertyName("documentTitle")]
	public required string DocumentTitle { get; init; }

	[JsonPropertyName("reason")]
	public required NotScannedReason Reason { get; init; }

	/// <summary>
	/// Pages, Language and Failure are each omitted from the JSON when null, so a reader must treat
	/// a missing key as null rather than expect an explicit null.
	/// </summary>
	[JsonPropertyName("pages")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public IReadOnlyList<int>? Pages { get; init; }

	[JsonPropertyName("language")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public string? Language { get; init; }

	[JsonPropertyName("failure")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public PrepareFailureReason? Failure { get; init; }
}
