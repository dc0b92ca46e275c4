using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// Deletes a custom numbering style.
/// </summary>
public sealed record NumberingStylesDeleteRequest
{
	/// <summary>Stable identifier of the custom numbering style to delete.</summary>
	[JsonPropertyName("styleId")]
	public required string StyleId { init; get; }
}
