namespace Lornetec.Bind.Types;

using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

/// <summary>
/// Hard block for an in-pack placeholder whose rendered text contains a
/// forbidden-term match.
/// </summary>
public sealed record ExportPreviewBlockedTermInPackTextDto : ExportPreviewBlockedDto
{
	/// <summary>
	/// Required, so every term-in-pack-text block always carries its params object.
	/// </summary>
	[JsonPropertyName("params")]
	public required ExportPreviewBlockedParamsDto5 Params { get; init; }
}
