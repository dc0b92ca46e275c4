using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Outcome of a completed export.
/// </summary>
public sealed record ExportRunResultJobIdDto : ExportRunResultDto
{
	/// <summary>
	/// Id of the export job.
	/// </summary>
	[JsonPropertyName("jobId")]
	public required string JobId { get; init; }

	/// <summary>
	/// Final progress snapshot.
	/// </summary>
	[JsonPropertyName("progress")]
	public required ExportProgressDto Progress { get; init; }
}
