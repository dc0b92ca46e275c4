namespace Lornetec.Bind.Types;

using System.Text.Json.Serialization;

/// <summary>
/// In-flight export progress piggybacked onto the tracked token response.
/// </summary>
public sealed record ExportProgressDto
{
	/// <summary>The phase the export loop just entered.</summary>
	[JsonPropertyName("phase")]
	public required ExportPhase Phase { get; init; }

	/// <summary>Recipients completed so far. Bounded <c>0..total</c>.</summary>
	[JsonPropertyName("done")]
	public required int Done { get; init; }

	/// <summary>Total recipient count.</summary>
	[JsonPropertyName("total")]
	public required int Total { get; init; }
}
