using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Outcome of a refused export.
/// </summary>
public sealed record ExportRunResultRefusedDto : ExportRunResultDto
{
	/// <summary>
	/// Refusals that stopped the export.
	/// </summary>
	[JsonPropertyName("refused")]
	public required IReadOnlyList<RefusalDto> Refused { get; init; }
}
