/*
 * Carries page-numbering results for one bundle: cover, index and total page counts, numbered rows
 * and optional revision, placement and section numbers.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

public sealed record NumberingDto
{
	[JsonPropertyName("bundleId")]
	public required string BundleId { get; init; }

	/// <summary>
	/// These counts carry no range check here, and nothing in this record ties TotalPages to the
	/// other counts or to Rows.
	/// </summary>
	[JsonPropertyName("coverPages")]
	public required int CoverPages { get; init; }

	[JsonPropertyName("indexPages")]
	public required int IndexPages { get; init; }

	[JsonPropertyName("totalPages")]
	public required int TotalPages { get; init; }

	[JsonPropertyName("rows")]
	public required IReadOnlyList<NumberingRowDto> Rows { get; init; }

	/// <summary>
	/// Revision, Placement and Sections are left out of the JSON when null.
	/// </summary>
	[JsonPropertyName("revision")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public int? Revision { get; init; }

	[JsonPropertyName("placement")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public PlacementDto? Placement { get; init; }

	[JsonPropertyName("sections")]
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public IReadOnlyList<SectionNumberDto>? Sections { get; init; }
}
